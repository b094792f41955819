using System;

/// <summary>
/// BufferAddress is pointer-sized via nint; PortNo ranges 0 to 65535.
/// </summary>
public delegate void CallBack(nint BufferAddress, ushort PortNo);
