/*
 * Shows a window that sets up a capture port with a crop window (offset, active size, scale),
 * starts capture as one shot, on a timer or continuously, and shows each frame with the interrupt
 * count, the interval and the frame rate. Frames arrive either through CallBackProc or through
 * ThreadProc waiting on a native event. Both wrap the frame in a 24-bit Bitmap kept in bmp and
 * send WM_Bmp so that DefWndProc updates the controls on the UI thread. button_set_Click must run
 * before any capture start, and every capture button calls it first. It stops the worker thread
 * and all ports before applying the settings again.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Runtime.InteropServices;
namespace Cropping
{
	public class Form1 : Form
	{
		/// <summary>
		/// Used as the bound for probing ports in the constructor and for the stop and close loops,
		/// which cover ports 0 to 15.
		/// </summary>
		const UInt16 Max_Port = 16;
		UInt16	PortNo=0;
		UInt16	Channel=0;
		UInt32	width;
		UInt32	height;
		byte		Video_Format;
		/// <summary>
		/// Bytes per pixel, passed to Set_Color_Format and used as the stride factor: a width of
		/// 480 gives a stride of 1440, which suits Format24bppRgb.
		/// </summary>
		byte		Byte_Pixel=3;
		/// <summary>
		/// Set true before the worker thread starts and false just before hEvent is signalled, so
		/// that ThreadProc returns after it wakes.
		/// </summary>
		bool		ISR_ON;
		Bitmap	bmp;
  		/// <summary>
  		/// Filled by Set_Int_Event; ThreadProc gives this handle to hEvent.
  		/// </summary>
  		IntPtr	Event;
		ManualResetEvent hEvent=new ManualResetEvent(false);
		Thread	mythread;
		/// <summary>
		/// Kept in a field so the delegate passed to native code stays referenced while the form
		/// lives.
		/// </summary>
		CallBack	mycallback;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.GroupBox groupBox5;
  
		private System.Windows.Forms.ComboBox comboBox_port;
		private System.Windows.Forms.ComboBox comboBox_channel;
		private System.Windows.Forms.ComboBox comboBox_format;
		private System.Windows.Forms.GroupBox groupBox6;
		private System.Windows.Forms.ComboBox comboBox_field;
		private System.Windows.Forms.GroupBox groupBox7;
		private System.Windows.Forms.RadioButton radioButton_thread;
		private System.Windows.Forms.RadioButton radioButton_callback;
		private System.Windows.Forms.Button button_set;
		private System.Windows.Forms.Button button_one;
		private System.Windows.Forms.Button button_auto;
		private System.Windows.Forms.Button button_continue;
		private System.Windows.Forms.Button button_stop;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.GroupBox groupBox8;
		private System.Windows.Forms.GroupBox groupBox9;
		private System.Windows.Forms.GroupBox groupBox10;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.GroupBox groupBox11;
		private System.Windows.Forms.GroupBox groupBox12;
		private System.Windows.Forms.GroupBox groupBox13;
		private System.Windows.Forms.TextBox textBox_XO;
		private System.Windows.Forms.TextBox textBox_XA;
		private System.Windows.Forms.TextBox textBox_XS;
		private System.Windows.Forms.TextBox textBox_YO;
		private System.Windows.Forms.TextBox textBox_YA;
		private System.Windows.Forms.TextBox textBox_YS;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.TextBox textBox_C;
		private System.Windows.Forms.TextBox textBox_interval;
		private System.Windows.Forms.TextBox textBox_rate;
		private System.Windows.Forms.Button button_save;
		private System.Windows.Forms.Timer timer1;

		// For User's Message code 
		const int WM_Bmp		=0x400;
		const int WM_StopCapture=0x401;

		[DllImport("kernel32.dll")]
		static extern Int16 QueryPerformanceCounter(ref double x);
		[DllImport("kernel32.dll")]
		static extern Int16 QueryPerformanceFrequency(ref double x);
		[DllImport("User32.dll")]
		static extern int SendMessage(IntPtr hWnd,int Msg,int wParam,int lParam);

		
		UInt32 Int_Count=0;
		/// <summary>
		/// Clock is the counter frequency; Cur and Pre are counter readings for the current frame
		/// and the previous one.
		/// </summary>
		double	Clock;
		double	Cur,Pre;
		private System.Windows.Forms.SaveFileDialog saveFileDialog1;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// SendMessage is synchronous, so the bmp, Cur and Pre read here belong to the frame that
		/// sent the message. With Clock 10,000,000 and Cur-Pre 333,333, the rate shows about 30 and
		/// the interval about 0.0333 seconds.
		/// </summary>
		protected override void DefWndProc(ref System.Windows.Forms.Message m)
		{
			switch(m.Msg)
			{
				case WM_Bmp: 
					textBox_C.Text=Int_Count.ToString();
					textBox_rate.Text=(Clock/(Cur-Pre)).ToString();
					textBox_interval.Text=((Cur-Pre)/Clock).ToString();
					// Only a different previous image is disposed, so the bitmap about to be shown
					// is never disposed.
					if(pictureBox1.Image!=null && pictureBox1.Image!=bmp)pictureBox1.Image.Dispose();
					pictureBox1.Image=bmp;
					// The picture box takes the frame's size, so the cropped and scaled image
					// shows at full size.
					this.pictureBox1.Width=bmp.Width;
					this.pictureBox1.Height=bmp.Height;
					break;
				case WM_StopCapture :
					Angelo.AngeloRTV_Capture_Stop(PortNo);
					timer1.Enabled=false;
				break;
				default:
					base.DefWndProc(ref m);
				break;
			}
		}

		private void CallBackProc(IntPtr BufferAddress,UInt16 PortNo)
		{
  			IntPtr  MyAddress=IntPtr.Zero;
  			UInt32  Format=0;
			UInt32 Int_status=0;
			
  			// Counted before the status check, so the count also includes interrupts that are then
  			// skipped.
  			Int_Count++;
			Angelo.AngeloRTV_Get_Int_Status(PortNo,ref Int_status);
			Angelo.AngeloRTV_Get_Frame (PortNo,ref MyAddress,ref width,ref height,ref Format
				);
			// When status bit 0 is set, the frame is not shown.
			if((Int_status & 0x1) == 0x1)
				return;

			//The above can ensure that the buffer is available and can be used.
  			if (width<=0 || height<=0)	//Wrong size
			{
				SendMessage(handle,WM_StopCapture,0,0);
				MessageBox.Show("Wrong size by user's setting");
				return;
			}
			Angelo.AngeloRTV_Set_GPIO_Sts(PortNo ,1);
			QueryPerformanceCounter(ref Cur);
			// This Bitmap constructor wraps the memory at BufferAddress without copying it.
			bmp=new Bitmap((int)width,(int)height,(int)(width*Byte_Pixel),System.Drawing.Imaging.PixelFormat.Format24bppRgb,BufferAddress);
			SendMessage(handle,WM_Bmp,0,0);
			// Set after the display message returns, so the next frame measures its interval from
			// this one.
			Pre=Cur;
		}
		/// <summary>
		/// Cached in the constructor so worker threads and callbacks can send messages without
		/// touching the form's Handle property.
		/// </summary>
		IntPtr handle;

		private void ThreadProc()
		{
			IntPtr  MyAddress=IntPtr.Zero;
			UInt32 Int_status=0;
  			UInt32  Format=0;

  			// Replaces the managed event's handle with the native one, so WaitOne blocks until the
  			// port signals.
  			hEvent.Handle=Event;
			while(true)
			{
				hEvent.WaitOne();
				// A ManualResetEvent stays signalled until it is reset, so without this the loop
				// would spin.
				hEvent.Reset();
				if(!ISR_ON)
					return;
				Int_Count ++;
				Angelo.AngeloRTV_Get_Int_Status(PortNo,ref Int_status);
				Angelo.AngeloRTV_Get_Frame (PortNo,ref MyAddress,ref width,ref height,ref Format
					);
				if((Int_status & 0x1) == 0x1)
					continue;

				// On this path the thread stops capture itself and ends, so a new thread only
				// starts after button_set_Click runs again.
				if (width<=0 || height<=0)	//Wrong size
				{
					timer1.Enabled=false;
					MessageBox.Show("Wrong size by user's setting");
					Angelo.AngeloRTV_Capture_Stop(PortNo);
					return;
				}

				Angelo.AngeloRTV_Set_GPIO_Sts(PortNo ,1);
				QueryPerformanceCounter(ref Cur);
				bmp=new Bitmap((int)width,(int)height,
					(int)(width*Byte_Pixel),System.Drawing.Imaging.PixelFormat.Format24bppRgb,MyAddress);
				SendMessage(handle,WM_Bmp,0,0);
				Pre=Cur;
			}
		}
		
		public Form1()
		{
			//初始化C#组件
			//Required for Windows Form Designer support
			InitializeComponent();
			mycallback=new CallBack(CallBackProc);
			// Reading Handle here creates the window handle before any capture can send a message.
			handle=this.Handle;
			QueryPerformanceFrequency(ref Clock);
			comboBox_port.SelectedIndex=0;
			comboBox_format.SelectedIndex=0;
			comboBox_channel.SelectedIndex=0;
			comboBox_field.SelectedIndex=0;
			radioButton_callback.Checked=true;
			textBox_XA.Text="480";
			textBox_XO.Text="160";
			// ToString uses the current culture, matching Double.Parse in button_set_Click.
			textBox_XS.Text=0.8.ToString();
			textBox_YA.Text="360";
			textBox_YO.Text="120";
			textBox_YS.Text=0.8.ToString();
			// Ports are initialised in order, and the first nonzero return ends the loop. If port
			// 2 fails, the message reports 2 ports.
			for (UInt16 i=0;i<Max_Port;i++) 
			{
				if(Angelo.AngeloRTV_Initial(i)!=0x0)
				{
		  			MessageBox.Show(" Total No. of AngeloRTV Port  = "+i.ToString());
		  			break;
				}
			}
		}
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		/// <summary>
		/// The combo entries set what the handlers parse: port and channel are 0 to 3, the format
		/// index (NTSC 0, PAL 1) becomes Video_Format, and the field index (Odd, Even, Any) goes to
		/// Capture_Config.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.textBox_C = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.button_set = new System.Windows.Forms.Button();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.comboBox_port = new System.Windows.Forms.ComboBox();
			this.groupBox4 = new System.Windows.Forms.GroupBox();
			this.comboBox_channel = new System.Windows.Forms.ComboBox();
			this.groupBox5 = new System.Windows.Forms.GroupBox();
			this.comboBox_format = new System.Windows.Forms.ComboBox();
			this.groupBox6 = new System.Windows.Forms.GroupBox();
			this.comboBox_field = new System.Windows.Forms.ComboBox();
			this.groupBox7 = new System.Windows.Forms.GroupBox();
			this.radioButton_thread = new System.Windows.Forms.RadioButton();
			this.radioButton_callback = new System.Windows.Forms.RadioButton();
			this.button_one = new System.Windows.Forms.Button();
			this.button_auto = new System.Windows.Forms.Button();
			this.button_continue = new System.Windows.Forms.Button();
			this.button_stop = new System.Windows.Forms.Button();
			this.textBox_interval = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.textBox_rate = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.button_save = new System.Windows.Forms.Button();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.groupBox8 = new System.Windows.Forms.GroupBox();
			this.textBox_XO = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.groupBox9 = new System.Windows.Forms.GroupBox();
			this.textBox_XA = new System.Windows.Forms.TextBox();
			this.groupBox10 = new System.Windows.Forms.GroupBox();
			this.textBox_XS = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.groupBox11 = new System.Windows.Forms.GroupBox();
			this.textBox_YO = new System.Windows.Forms.TextBox();
			this.groupBox12 = new System.Windows.Forms.GroupBox();
			this.textBox_YS = new System.Windows.Forms.TextBox();
			this.groupBox13 = new System.Windows.Forms.GroupBox();
			this.textBox_YA = new System.Windows.Forms.TextBox();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
			this.groupBox1.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.groupBox4.SuspendLayout();
			this.groupBox5.SuspendLayout();
			this.groupBox6.SuspendLayout();
			this.groupBox7.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBox8.SuspendLayout();
			this.groupBox9.SuspendLayout();
			this.groupBox10.SuspendLayout();
			this.groupBox11.SuspendLayout();
			this.groupBox12.SuspendLayout();
			this.groupBox13.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.textBox_C);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Controls.Add(this.button_set);
			this.groupBox1.Controls.Add(this.groupBox3);
			this.groupBox1.Controls.Add(this.groupBox4);
			this.groupBox1.Controls.Add(this.groupBox5);
			this.groupBox1.Controls.Add(this.groupBox6);
			this.groupBox1.Controls.Add(this.groupBox7);
			this.groupBox1.Controls.Add(this.button_one);
			this.groupBox1.Controls.Add(this.button_auto);
			this.groupBox1.Controls.Add(this.button_continue);
			this.groupBox1.Controls.Add(this.button_stop);
			this.groupBox1.Controls.Add(this.textBox_interval);
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Controls.Add(this.textBox_rate);
			this.groupBox1.Controls.Add(this.label3);
			this.groupBox1.Controls.Add(this.button_save);
			this.groupBox1.Dock = System.Windows.Forms.DockStyle.Right;
			this.groupBox1.Location = new System.Drawing.Point(744, 0);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(120, 638);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			// 
			// textBox_C
			// 
			this.textBox_C.Location = new System.Drawing.Point(8, 437);
			this.textBox_C.Name = "textBox_C";
			this.textBox_C.Size = new System.Drawing.Size(80, 20);
			this.textBox_C.TabIndex = 4;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 423);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(80, 14);
			this.label1.TabIndex = 3;
			this.label1.Text = "Interrupt Count:";
			// 
			// button_set
			// 
			this.button_set.Location = new System.Drawing.Point(8, 250);
			this.button_set.Name = "button_set";
			this.button_set.Size = new System.Drawing.Size(96, 20);
			this.button_set.TabIndex = 2;
			this.button_set.Text = "Set Config";
			this.button_set.Click += new System.EventHandler(this.button_set_Click);
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.comboBox_port);
			this.groupBox3.Location = new System.Drawing.Point(8, 14);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(96, 41);
			this.groupBox3.TabIndex = 0;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "Port";
			// 
			// comboBox_port
			// 
			this.comboBox_port.Items.AddRange(new object[] {
				"0",
				"1",
				"2",
				"3"});
			this.comboBox_port.Location = new System.Drawing.Point(8, 14);
			this.comboBox_port.Name = "comboBox_port";
			this.comboBox_port.Size = new System.Drawing.Size(80, 21);
			this.comboBox_port.TabIndex = 0;
			// 
			// groupBox4
			// 
			this.groupBox4.Controls.Add(this.comboBox_channel);
			this.groupBox4.Location = new System.Drawing.Point(8, 55);
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.Size = new System.Drawing.Size(96, 42);
			this.groupBox4.TabIndex = 0;
			this.groupBox4.TabStop = false;
			this.groupBox4.Text = "Channel";
			// 
			// comboBox_channel
			// 
			this.comboBox_channel.Items.AddRange(new object[] {
				"0",
				"1",
				"2",
				"3"});
			this.comboBox_channel.Location = new System.Drawing.Point(8, 14);
			this.comboBox_channel.Name = "comboBox_channel";
			this.comboBox_channel.Size = new System.Drawing.Size(80, 21);
			this.comboBox_channel.TabIndex = 0;
			// 
			// groupBox5
			// 
			this.groupBox5.Controls.Add(this.comboBox_format);
			this.groupBox5.Location = new System.Drawing.Point(8, 97);
			this.groupBox5.Name = "groupBox5";
			this.groupBox5.Size = new System.Drawing.Size(104, 42);
			this.groupBox5.TabIndex = 0;
			this.groupBox5.TabStop = false;
			this.groupBox5.Text = "Format";
			// 
			// comboBox_format
			// 
			this.comboBox_format.Items.AddRange(new object[] {
				"NTSC",
				"PAL"});
			this.comboBox_format.Location = new System.Drawing.Point(8, 14);
			this.comboBox_format.Name = "comboBox_format";
			this.comboBox_format.Size = new System.Drawing.Size(88, 21);
			this.comboBox_format.TabIndex = 0;
			// 
			// groupBox6
			// 
			this.groupBox6.Controls.Add(this.comboBox_field);
			this.groupBox6.Location = new System.Drawing.Point(8, 201);
			this.groupBox6.Name = "groupBox6";
			this.groupBox6.Size = new System.Drawing.Size(96, 42);
			this.groupBox6.TabIndex = 0;
			this.groupBox6.TabStop = false;
			this.groupBox6.Text = "Start Field";
			// 
			// comboBox_field
			// 
			this.comboBox_field.Items.AddRange(new object[] {
				"Odd",
				"Even ",
				"Any"});
			this.comboBox_field.Location = new System.Drawing.Point(8, 14);
			this.comboBox_field.Name = "comboBox_field";
			this.comboBox_field.Size = new System.Drawing.Size(80, 21);
			this.comboBox_field.TabIndex = 0;
			// 
			// groupBox7
			// 
			this.groupBox7.Controls.Add(this.radioButton_thread);
			this.groupBox7.Controls.Add(this.radioButton_callback);
			this.groupBox7.Location = new System.Drawing.Point(8, 146);
			this.groupBox7.Name = "groupBox7";
			this.groupBox7.Size = new System.Drawing.Size(96, 48);
			this.groupBox7.TabIndex = 1;
			this.groupBox7.TabStop = false;
			this.groupBox7.Text = "Interrupt";
			// 
			// radioButton_thread
			// 
			this.radioButton_thread.Location = new System.Drawing.Point(16, 14);
			this.radioButton_thread.Name = "radioButton_thread";
			this.radioButton_thread.Size = new System.Drawing.Size(72, 14);
			this.radioButton_thread.TabIndex = 0;
			this.radioButton_thread.Text = "Thread";
			// 
			// radioButton_callback
			// 
			this.radioButton_callback.Location = new System.Drawing.Point(16, 28);
			this.radioButton_callback.Name = "radioButton_callback";
			this.radioButton_callback.Size = new System.Drawing.Size(74, 14);
			this.radioButton_callback.TabIndex = 0;
			this.radioButton_callback.Text = "Callback";
			// 
			// button_one
			// 
			this.button_one.Location = new System.Drawing.Point(8, 277);
			this.button_one.Name = "button_one";
			this.button_one.Size = new System.Drawing.Size(96, 21);
			this.button_one.TabIndex = 2;
			this.button_one.Text = "One Shot";
			this.button_one.Click += new System.EventHandler(this.button_one_Click);
			// 
			// button_auto
			// 
			this.button_auto.Location = new System.Drawing.Point(8, 305);
			this.button_auto.Name = "button_auto";
			this.button_auto.Size = new System.Drawing.Size(96, 21);
			this.button_auto.TabIndex = 2;
			this.button_auto.Text = "Auto";
			this.button_auto.Click += new System.EventHandler(this.button_auto_Click);
			// 
			// button_continue
			// 
			this.button_continue.Location = new System.Drawing.Point(8, 333);
			this.button_continue.Name = "button_continue";
			this.button_continue.Size = new System.Drawing.Size(104, 21);
			this.button_continue.TabIndex = 2;
			this.button_continue.Text = "Continuous Grab";
			this.button_continue.Click += new System.EventHandler(this.button_continue_Click);
			// 
			// button_stop
			// 
			this.button_stop.Location = new System.Drawing.Point(8, 361);
			this.button_stop.Name = "button_stop";
			this.button_stop.Size = new System.Drawing.Size(96, 20);
			this.button_stop.TabIndex = 2;
			this.button_stop.Text = "Stop";
			this.button_stop.Click += new System.EventHandler(this.button_stop_Click);
			// 
			// textBox_interval
			// 
			this.textBox_interval.Location = new System.Drawing.Point(8, 478);
			this.textBox_interval.Name = "textBox_interval";
			this.textBox_interval.Size = new System.Drawing.Size(80, 20);
			this.textBox_interval.TabIndex = 4;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 465);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(80, 13);
			this.label2.TabIndex = 3;
			this.label2.Text = "Interval:";
			// 
			// textBox_rate
			// 
			this.textBox_rate.Location = new System.Drawing.Point(8, 520);
			this.textBox_rate.Name = "textBox_rate";
			this.textBox_rate.Size = new System.Drawing.Size(80, 20);
			this.textBox_rate.TabIndex = 4;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 506);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(80, 14);
			this.label3.TabIndex = 3;
			this.label3.Text = "Frame Rate:";
			// 
			// button_save
			// 
			this.button_save.Location = new System.Drawing.Point(8, 388);
			this.button_save.Name = "button_save";
			this.button_save.Size = new System.Drawing.Size(96, 21);
			this.button_save.TabIndex = 2;
			this.button_save.Text = "Save";
			this.button_save.Click += new System.EventHandler(this.button_save_Click);
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.groupBox8);
			this.groupBox2.Controls.Add(this.label4);
			this.groupBox2.Controls.Add(this.groupBox9);
			this.groupBox2.Controls.Add(this.groupBox10);
			this.groupBox2.Controls.Add(this.label5);
			this.groupBox2.Controls.Add(this.groupBox11);
			this.groupBox2.Controls.Add(this.groupBox12);
			this.groupBox2.Controls.Add(this.groupBox13);
			this.groupBox2.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.groupBox2.Location = new System.Drawing.Point(0, 562);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(744, 76);
			this.groupBox2.TabIndex = 1;
			this.groupBox2.TabStop = false;
			// 
			// groupBox8
			// 
			this.groupBox8.Controls.Add(this.textBox_XO);
			this.groupBox8.Location = new System.Drawing.Point(8, 28);
			this.groupBox8.Name = "groupBox8";
			this.groupBox8.Size = new System.Drawing.Size(96, 41);
			this.groupBox8.TabIndex = 1;
			this.groupBox8.TabStop = false;
			this.groupBox8.Text = "X_Offset";
			// 
			// textBox_XO
			// 
			this.textBox_XO.Location = new System.Drawing.Point(8, 14);
			this.textBox_XO.Name = "textBox_XO";
			this.textBox_XO.Size = new System.Drawing.Size(80, 20);
			this.textBox_XO.TabIndex = 2;
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(8, 7);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(136, 14);
			this.label4.TabIndex = 0;
			this.label4.Text = "X_Offset+X_Active<=640";
			// 
			// groupBox9
			// 
			this.groupBox9.Controls.Add(this.textBox_XA);
			this.groupBox9.Location = new System.Drawing.Point(112, 28);
			this.groupBox9.Name = "groupBox9";
			this.groupBox9.Size = new System.Drawing.Size(96, 41);
			this.groupBox9.TabIndex = 1;
			this.groupBox9.TabStop = false;
			this.groupBox9.Text = "X_Active";
			// 
			// textBox_XA
			// 
			this.textBox_XA.Location = new System.Drawing.Point(8, 14);
			this.textBox_XA.Name = "textBox_XA";
			this.textBox_XA.Size = new System.Drawing.Size(80, 20);
			this.textBox_XA.TabIndex = 3;
			// 
			// groupBox10
			// 
			this.groupBox10.Controls.Add(this.textBox_XS);
			this.groupBox10.Location = new System.Drawing.Point(216, 28);
			this.groupBox10.Name = "groupBox10";
			this.groupBox10.Size = new System.Drawing.Size(96, 41);
			this.groupBox10.TabIndex = 1;
			this.groupBox10.TabStop = false;
			this.groupBox10.Text = "X_Scale";
			// 
			// textBox_XS
			// 
			this.textBox_XS.Location = new System.Drawing.Point(8, 14);
			this.textBox_XS.Name = "textBox_XS";
			this.textBox_XS.Size = new System.Drawing.Size(80, 20);
			this.textBox_XS.TabIndex = 3;
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(336, 7);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(136, 14);
			this.label5.TabIndex = 0;
			this.label5.Text = "Y_Offset+Y_Active<=480";
			// 
			// groupBox11
			// 
			this.groupBox11.Controls.Add(this.textBox_YO);
			this.groupBox11.Location = new System.Drawing.Point(336, 28);
			this.groupBox11.Name = "groupBox11";
			this.groupBox11.Size = new System.Drawing.Size(96, 41);
			this.groupBox11.TabIndex = 1;
			this.groupBox11.TabStop = false;
			this.groupBox11.Text = "Y_Offset";
			// 
			// textBox_YO
			// 
			this.textBox_YO.Location = new System.Drawing.Point(8, 14);
			this.textBox_YO.Name = "textBox_YO";
			this.textBox_YO.Size = new System.Drawing.Size(80, 20);
			this.textBox_YO.TabIndex = 3;
			// 
			// groupBox12
			// 
			this.groupBox12.Controls.Add(this.textBox_YS);
			this.groupBox12.Location = new System.Drawing.Point(544, 28);
			this.groupBox12.Name = "groupBox12";
			this.groupBox12.Size = new System.Drawing.Size(96, 41);
			this.groupBox12.TabIndex = 1;
			this.groupBox12.TabStop = false;
			this.groupBox12.Text = "Y_Scale";
			// 
			// textBox_YS
			// 
			this.textBox_YS.Location = new System.Drawing.Point(8, 14);
			this.textBox_YS.Name = "textBox_YS";
			this.textBox_YS.Size = new System.Drawing.Size(80, 20);
			this.textBox_YS.TabIndex = 3;
			// 
			// groupBox13
			// 
			this.groupBox13.Controls.Add(this.textBox_YA);
			this.groupBox13.Location = new System.Drawing.Point(440, 28);
			this.groupBox13.Name = "groupBox13";
			this.groupBox13.Size = new System.Drawing.Size(96, 41);
			this.groupBox13.TabIndex = 1;
			this.groupBox13.TabStop = false;
			this.groupBox13.Text = "Y_Active";
			// 
			// textBox_YA
			// 
			this.textBox_YA.Location = new System.Drawing.Point(8, 14);
			this.textBox_YA.Name = "textBox_YA";
			this.textBox_YA.Size = new System.Drawing.Size(80, 20);
			this.textBox_YA.TabIndex = 3;
			// 
			// pictureBox1
			// 
			this.pictureBox1.Location = new System.Drawing.Point(8, 7);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(536, 270);
			this.pictureBox1.TabIndex = 2;
			this.pictureBox1.TabStop = false;
			// 
			// timer1
			// 
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// Form1
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(864, 638);
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox1);
			this.Name = "Form1";
			this.Text = "Cropping";
			this.Closed += new System.EventHandler(this.Form1_Closed);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.groupBox3.ResumeLayout(false);
			this.groupBox4.ResumeLayout(false);
			this.groupBox5.ResumeLayout(false);
			this.groupBox6.ResumeLayout(false);
			this.groupBox7.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.groupBox8.ResumeLayout(false);
			this.groupBox8.PerformLayout();
			this.groupBox9.ResumeLayout(false);
			this.groupBox9.PerformLayout();
			this.groupBox10.ResumeLayout(false);
			this.groupBox10.PerformLayout();
			this.groupBox11.ResumeLayout(false);
			this.groupBox11.PerformLayout();
			this.groupBox12.ResumeLayout(false);
			this.groupBox12.PerformLayout();
			this.groupBox13.ResumeLayout(false);
			this.groupBox13.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);

		}
		[STAThread]
		static void Main() 
		{
			Application.Run(new Form1());
		}

		private void button_set_Click(object sender, System.EventArgs e)
		{
			// SelectedItem must not be null; the constructor selects index 0 in each combo.
			PortNo=UInt16.Parse(comboBox_port.SelectedItem.ToString());
			Channel=UInt16.Parse(comboBox_channel.SelectedItem.ToString());
			Video_Format=byte.Parse(comboBox_format.SelectedIndex.ToString());
			UInt32	X_ACTIVE,Y_ACTIVE,X_OFFSET,Y_OFFSET;
			Double X_SCALE=1,Y_SCALE=1;
			// Channel becomes a one-bit mask: channel 2 gives 4.
			UInt16 CH=(UInt16)Math.Pow(2,Channel);

			// Empty boxes get defaults that are written back, so the window shows the values
			// actually used.
			if(textBox_XS.Text=="")textBox_XS.Text="1";
			if(textBox_XA.Text=="")textBox_XA.Text="10";
			if(textBox_XO.Text=="")textBox_XO.Text="0";
			X_SCALE=Double.Parse(textBox_XS.Text);
			X_ACTIVE=UInt32.Parse(textBox_XA.Text);
			X_OFFSET=UInt32.Parse(textBox_XO.Text);

			if(textBox_YS.Text=="")textBox_YS.Text="1";
			if(textBox_YA.Text=="")textBox_YA.Text="10";
			if(textBox_YO.Text=="")textBox_YO.Text="0";
			Y_SCALE=Double.Parse(textBox_YS.Text);
			Y_ACTIVE=UInt32.Parse(textBox_YA.Text);
			Y_OFFSET=UInt32.Parse(textBox_YO.Text);

			// The callback is cleared first, then any worker is ended by ISR_ON=false, Set and
			// Join, before the ports are stopped.
			Angelo.AngeloRTV_Set_Callback(PortNo,null);
			if(mythread!=null)
			{
				ISR_ON=false;
				hEvent.Set();
				mythread.Join();
				mythread=null;
			}
			 // Every port is stopped, not just the selected one.
			 for (UInt16 i = 0; i < Max_Port; i++)
             {
                 Angelo.AngeloRTV_Capture_Stop(i);
             }
			timer1.Enabled=false;
			
			Int_Count=0;
			if(radioButton_thread.Checked)
			{
				ISR_ON=true;
				Angelo.AngeloRTV_Set_Int_Event(PortNo,ref Event);
  				mythread=new	Thread(new ThreadStart(ThreadProc));
  				mythread.Start();
			}
			else
			{
				Angelo.AngeloRTV_Set_Callback(PortNo,mycallback);
			}
   			
			// Geometry and channel are applied after the interrupt route is chosen.
			Angelo.AngeloRTV_Set_Color_Format(PortNo,Byte_Pixel);
   			Angelo.AngeloRTV_Set_Video_Format(PortNo,Video_Format);
			Angelo.AngeloRTV_Set_Image_Geometric(PortNo,X_OFFSET,Y_OFFSET,X_ACTIVE,Y_ACTIVE,X_SCALE,Y_SCALE);
			Angelo.AngeloRTV_Select_Channel(PortNo,CH);
		}

		/// <summary>
		/// GPIO goes to 0 and Pre is stamped before the start, so the first frame's interval is
		/// measured from this click; a start count of 1 requests a single frame, and -200 is
		/// reported as capture still running.
		/// </summary>
		private void button_one_Click(object sender, System.EventArgs e)
		{
			button_set_Click(sender,e);
			Angelo.AngeloRTV_Set_GPIO_Sts(PortNo ,0);
			QueryPerformanceCounter(ref Pre);			
			Angelo.AngeloRTV_Capture_Config(PortNo,(UInt32)(comboBox_field.SelectedIndex));
			short ret=Angelo.AngeloRTV_Capture_Start(PortNo,1);
			if(ret==-200)
				System.Windows.Forms.MessageBox.Show("Image In Processing, please stop the Capture !");
		}

		private void button_continue_Click(object sender, System.EventArgs e)
		{
			button_set_Click(sender,e);
			//Mode 5 : trig one frame after int end
			Angelo.AngeloRTV_Set_Image_Config(PortNo,5,0);
			Angelo.AngeloRTV_Capture_Config(PortNo,(UInt32)(comboBox_field.SelectedIndex));
			// 0xFFFFFFFF is passed as the frame count, so capture runs until Stop.
			Angelo.AngeloRTV_Capture_Start(PortNo,0xFFFFFFFF);
		}

		private void button_stop_Click(object sender, System.EventArgs e)
		{
			 Angelo.AngeloRTV_Capture_Stop(PortNo);
			 timer1.Enabled=false;
		}

		/// <summary>
		/// The shown image is disposed and cleared before the next shot. The timer is enabled again
		/// because button_set_Click, called through button_one_Click, turns it off.
		/// </summary>
		private void timer1_Tick(object sender, System.EventArgs e)
		{
			if(pictureBox1.Image!=null)pictureBox1.Image.Dispose();
			pictureBox1.Image=null; 
			button_one_Click(sender,e);
			timer1.Enabled=true;
		}

		private void button_auto_Click(object sender, System.EventArgs e)
		{
			timer1.Enabled=true;
			// A new single shot is taken every 100 ms until Stop.
			timer1.Interval=100;
		}

		/// <summary>
		/// Closing runs the same teardown as button_set_Click, then also calls Close on each of the
		/// 16 ports.
		/// </summary>
		private void Form1_Closed(object sender, System.EventArgs e)
		{
		   Angelo.AngeloRTV_Set_Callback(PortNo,null);
			if(mythread!=null)
			{
				ISR_ON=false;
				hEvent.Set();
				mythread.Join();
				mythread=null;
			}
			for (UInt16 i=0;i<Max_Port;i++) 
			{
				Angelo.AngeloRTV_Capture_Stop(i);
				Angelo.AngeloRTV_Close(i);
			}
	  		timer1.Enabled=false;
		}

		private void button_save_Click(object sender, System.EventArgs e)
		{
			saveFileDialog1.Filter="Color TIF Files (*.tif)|*.tif|Color BMP Files (*.bmp)|*.bmp|Jpeg Files (*.jpg)|*.jpg";    
			saveFileDialog1.Title = "Save an Image File";            
			saveFileDialog1.FileName="Image";        
			if (saveFileDialog1.ShowDialog() == DialogResult.OK && saveFileDialog1.FileName != "")            
			 {                
				// FilterIndex 1, 2 and 3 map to type codes 0, 1 and 2; only JPEG passes 50 as the
				// last argument.
				switch(saveFileDialog1.FilterIndex)
				{
					case 1 :
						Angelo.AngeloRTV_Save_File(PortNo,saveFileDialog1.FileName,0,0);
						break;
					case 2 :
						Angelo.AngeloRTV_Save_File(PortNo,saveFileDialog1.FileName,1,0);
						break;
					case 3 :
						Angelo.AngeloRTV_Save_File(PortNo,saveFileDialog1.FileName,2,50);
						break;
				}
			}
		}

    }
}
