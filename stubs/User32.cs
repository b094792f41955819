// Stand-in for User32.dll SendMessage, called from stubs/win32.c: delivers the message to the window on
// the thread that owns the window and waits until it has run, as Windows does.
using System;
using System.Reflection;
using System.Windows.Forms;

static class User32
{
	// Windows delivers a sent message even while the window's thread waits in Thread.Join; Mono does
	// not, so the wait is bounded, and a message the window's thread has not run by then stays queued.
	const int Wait_Ms=300;
	// Form1 sends application messages (WM_USER and up), which a Form on Windows hands on to DefWndProc.
	// Mono's Control.WndProc takes 0x401 for its own mouse-enter message, so they go to DefWndProc directly.
	static readonly MethodInfo DefWndProc=typeof(Control).GetMethod("DefWndProc",BindingFlags.NonPublic|BindingFlags.Instance);

	static int SendMessage(IntPtr hWnd,int Msg,int wParam,int lParam)
	{
		Control window=Control.FromHandle(hWnd);
		if(window==null)
			return 0;
		object[] m={Message.Create(hWnd,Msg,(IntPtr)wParam,(IntPtr)lParam)};
		MethodInvoker deliver=delegate{DefWndProc.Invoke(window,m);};
		if(!window.InvokeRequired)
			deliver();
		else
			window.BeginInvoke(deliver).AsyncWaitHandle.WaitOne(Wait_Ms);
		return (int)((Message)m[0]).Result;
	}
}
