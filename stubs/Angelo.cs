// Stand-in for the capture card and its driver (class Angelo), which these machines lack. Each of its
// four ports renders a test picture for the selected input, crops and scales it as the card does, and
// delivers the frames at the video format's rate through the callback or the interrupt event.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Threading;

public class Angelo
{
	const UInt16 Ports=4;
	const UInt32 Until_Stopped=0xFFFFFFFF;
	static Port[] ports=new Port[Ports];

	class Port
	{
		public byte Video_Format,Byte_Pixel=3,GPIO;
		public UInt16 Channel_Mask=1;
		public UInt32 X_Offset,Y_Offset,X_Active=640,Y_Active=480,Field,Image_Mode,Image_Value;
		public double X_Scale=1,Y_Scale=1;
		public CallBack Callback;
		public EventWaitHandle Event;
		public IntPtr Buffer;
		public int Buffer_Size;
		// Buffers outgrown by a larger frame: Form1's Bitmap may still wrap them, so they live until Close.
		public List<IntPtr> Old_Buffers=new List<IntPtr>();
		public UInt32 Width,Height,Status=1,Frame_No;
		public bool Capturing;
		// Changes on every start and stop, so that the thread of a stopped capture delivers no more.
		public int Capture_No;
	}

	static Port Get(UInt16 PortNo)
	{
		return PortNo<Ports?ports[PortNo]:null;
	}

	static Int16 Change(UInt16 PortNo,Action<Port> change)
	{
		Port p=Get(PortNo);
		if(p==null)
			return -1;
		lock(p)
			change(p);
		return 0;
	}

	public static Int16 AngeloRTV_Initial(UInt16 PortNo)
	{
		if(PortNo>=Ports)
			return -1;
		AngeloRTV_Close(PortNo);
		ports[PortNo]=new Port();
		return 0;
	}

	// 0 NTSC, 640x480 at 29.97 frames a second; 1 PAL, 768x576 at 25.
	public static Int16 AngeloRTV_Set_Video_Format(UInt16 PortNo,byte Format)
	{
		return Change(PortNo,p=>p.Video_Format=Format);
	}

	public static Int16 AngeloRTV_Select_Channel(UInt16 PortNo,UInt16 Mask)
	{
		return Change(PortNo,p=>p.Channel_Mask=Mask);
	}

	public static Int16 AngeloRTV_Set_Color_Format(UInt16 PortNo,byte Byte_Pixel)
	{
		return Change(PortNo,p=>p.Byte_Pixel=Byte_Pixel);
	}

	public static Int16 AngeloRTV_Set_Image_Geometric(UInt16 PortNo,UInt32 X_Offset,UInt32 Y_Offset,UInt32 X_Active,UInt32 Y_Active,double X_Scale,double Y_Scale)
	{
		return Change(PortNo,p=>{p.X_Offset=X_Offset;p.Y_Offset=Y_Offset;p.X_Active=X_Active;p.Y_Active=Y_Active;p.X_Scale=X_Scale;p.Y_Scale=Y_Scale;});
	}

	public static Int16 AngeloRTV_Capture_Config(UInt16 PortNo,UInt32 Field)
	{
		return Change(PortNo,p=>p.Field=Field);
	}

	public static Int16 AngeloRTV_Set_Image_Config(UInt16 PortNo,UInt32 Mode,UInt32 Value)
	{
		return Change(PortNo,p=>{p.Image_Mode=Mode;p.Image_Value=Value;});
	}

	public static Int16 AngeloRTV_Set_GPIO_Sts(UInt16 PortNo,byte Value)
	{
		return Change(PortNo,p=>p.GPIO=Value);
	}

	public static Int16 AngeloRTV_Set_Callback(UInt16 PortNo,CallBack Callback)
	{
		return Change(PortNo,p=>p.Callback=Callback);
	}

	// A new event on every call: Form1 hands the handle to a WaitHandle, which takes it over and closes it.
	public static Int16 AngeloRTV_Set_Int_Event(UInt16 PortNo,ref IntPtr Handle)
	{
		EventWaitHandle Event=new EventWaitHandle(false,EventResetMode.ManualReset);
		GC.SuppressFinalize(Event.SafeWaitHandle);
		Handle=Event.SafeWaitHandle.DangerousGetHandle();
		return Change(PortNo,p=>p.Event=Event);
	}

	public static Int16 AngeloRTV_Get_Frame(UInt16 PortNo,ref IntPtr Address,ref UInt32 Width,ref UInt32 Height,ref UInt32 Format)
	{
		Port p=Get(PortNo);
		if(p==null)
			return -1;
		lock(p)
		{
			Address=p.Buffer;
			Width=p.Width;
			Height=p.Height;
			Format=p.Byte_Pixel;
		}
		return 0;
	}

	// 0 once a frame is complete.
	public static Int16 AngeloRTV_Get_Int_Status(UInt16 PortNo,ref UInt32 Status)
	{
		Port p=Get(PortNo);
		if(p==null)
			return -1;
		Status=p.Status;
		return 0;
	}

	// -200 while a capture runs on the port; else Count frames, or frames until stopped for 0xFFFFFFFF.
	public static Int16 AngeloRTV_Capture_Start(UInt16 PortNo,UInt32 Count)
	{
		Port p=Get(PortNo);
		if(p==null)
			return -1;
		lock(p)
		{
			if(p.Capturing)
				return -200;
			p.Capturing=true;
			int Capture_No=++p.Capture_No;
			Thread capture=new Thread(()=>Deliver(PortNo,p,Count,Capture_No));
			capture.IsBackground=true;
			capture.Start();
		}
		return 0;
	}

	// Does not wait for a frame in flight: its callback may be waiting for the thread that stops.
	public static Int16 AngeloRTV_Capture_Stop(UInt16 PortNo)
	{
		return Change(PortNo,p=>{p.Capture_No++;p.Capturing=false;});
	}

	public static Int16 AngeloRTV_Close(UInt16 PortNo)
	{
		Port p=Get(PortNo);
		if(p==null)
			return -1;
		AngeloRTV_Capture_Stop(PortNo);
		lock(p)
		{
			ports[PortNo]=null;
			p.Old_Buffers.Add(p.Buffer);
			foreach(IntPtr Buffer in p.Old_Buffers)
				Marshal.FreeHGlobal(Buffer);
		}
		return 0;
	}

	// Type 0 TIF, 1 BMP, 2 JPEG at the given quality.
	public static Int16 AngeloRTV_Save_File(UInt16 PortNo,string Path,byte Type,byte Quality)
	{
		Port p=Get(PortNo);
		if(p==null || p.Width*p.Height==0)
			return -1;
		ImageFormat format=Type==0?ImageFormat.Tiff:Type==1?ImageFormat.Bmp:ImageFormat.Jpeg;
		EncoderParameters parameters=new EncoderParameters(1);
		parameters.Param[0]=new EncoderParameter(Encoder.Quality,(long)Quality);
		lock(p)
			try
			{
				// Copied row by row: libgdiplus reads a Bitmap that wraps a 24-bit buffer as 4 bytes a pixel.
				using(Bitmap frame=new Bitmap((int)p.Width,(int)p.Height,PixelFormat.Format24bppRgb))
				{
					BitmapData data=frame.LockBits(new Rectangle(0,0,frame.Width,frame.Height),ImageLockMode.WriteOnly,PixelFormat.Format24bppRgb);
					byte[] line=new byte[p.Width*p.Byte_Pixel];
					for(int y=0;y<frame.Height;y++)
					{
						Marshal.Copy(p.Buffer+y*line.Length,line,0,line.Length);
						Marshal.Copy(line,0,data.Scan0+y*data.Stride,line.Length);
					}
					frame.UnlockBits(data);
					frame.Save(Path,Array.Find(ImageCodecInfo.GetImageEncoders(),c=>c.FormatID==format.Guid),parameters);
				}
			}
			catch(Exception)	// a driver tells of a file it cannot write by its return value
			{
				return -2;
			}
		return 0;
	}

	static void Deliver(UInt16 PortNo,Port p,UInt32 Count,int Capture_No)
	{
		Stopwatch clock=Stopwatch.StartNew();
		for(UInt32 n=1;Count==Until_Stopped || n<=Count;n++)
		{
			double Period_Ms=p.Video_Format==0?1001.0/30:1000.0/25;
			int wait=(int)(n*Period_Ms-clock.Elapsed.TotalMilliseconds);
			if(wait>0)
				Thread.Sleep(wait);
			CallBack callback;
			EventWaitHandle Event;
			IntPtr Buffer;
			lock(p)
			{
				if(p.Capture_No!=Capture_No)
					return;
				Render(p);
				callback=p.Callback;
				Event=p.Event;
				Buffer=p.Buffer;
			}
			if(callback!=null)
				callback(Buffer,PortNo);
			if(Event!=null)
				Event.Set();
		}
		lock(p)
			if(p.Capture_No==Capture_No)
				p.Capturing=false;
	}

	// Frame pixel (x, y) is source pixel (X_Offset + x/X_Scale, Y_Offset + y/Y_Scale), black outside
	// the source, stored B, G, R.
	static void Render(Port p)
	{
		UInt32 Source_Width=p.Video_Format==0?640u:768u,Source_Height=p.Video_Format==0?480u:576u;
		int Input=0;
		while((p.Channel_Mask>>Input)>1)
			Input++;
		p.Width=(UInt32)(p.X_Active*p.X_Scale);
		p.Height=(UInt32)(p.Y_Active*p.Y_Scale);
		int Stride=(int)(p.Width*p.Byte_Pixel);
		if(Stride*(int)p.Height>p.Buffer_Size)
		{
			p.Old_Buffers.Add(p.Buffer);
			p.Buffer_Size=Stride*(int)p.Height;
			p.Buffer=Marshal.AllocHGlobal(p.Buffer_Size);
		}
		byte[] line=new byte[Stride];
		for(UInt32 y=0;Stride>0 && y<p.Height;y++)
		{
			UInt32 sy=p.Y_Offset+(UInt32)(y/p.Y_Scale);
			for(UInt32 x=0;x<p.Width;x++)
			{
				UInt32 sx=p.X_Offset+(UInt32)(x/p.X_Scale);
				Color c=sx<Source_Width && sy<Source_Height?Test_Picture(sx,sy,Source_Width,Source_Height,Input,p.Frame_No):Color.Black;
				line[x*p.Byte_Pixel]=c.B;
				line[x*p.Byte_Pixel+1]=c.G;
				line[x*p.Byte_Pixel+2]=c.R;
			}
			Marshal.Copy(line,0,p.Buffer+(int)y*Stride,Stride);
		}
		p.Frame_No++;
		p.Status=0;
	}

	// Eight colour bars across the width (white, yellow, cyan, green, magenta, red, blue, black), each
	// input starting one bar further on; eight steps of brightness down the height; and a band eight
	// lines high, in inverted colours, that moves down four lines a frame.
	static Color Test_Picture(UInt32 sx,UInt32 sy,UInt32 Width,UInt32 Height,int Input,UInt32 Frame_No)
	{
		int Bar=(int)((sx*8/Width+Input)%8);
		int Level=255-(int)(sy*8/Height)*32;
		int Invert=(sy+Height-Frame_No*4%Height)%Height<8?255:0;
		return Color.FromArgb((Bar&2)==0?Level^Invert:Invert,(Bar&4)==0?Level^Invert:Invert,(Bar&1)==0?Level^Invert:Invert);
	}
}
