/*
 * Defines a callback signature taking a raw buffer address and an unsigned 16-bit port number.
 */
using System;

public delegate void CallBack(IntPtr BufferAddress, UInt16 PortNo);
