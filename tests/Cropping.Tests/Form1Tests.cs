using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Cropping;
using Xunit;

// Each test builds Form1 as Main does and drives it through its own handlers, pumping the UI thread.
public class Form1Tests : IDisposable
{
	const BindingFlags Private=BindingFlags.NonPublic|BindingFlags.Instance;
	static readonly string[] Crop_Fields=new[]{"textBox_XO","textBox_YO","textBox_XA","textBox_YA","textBox_XS","textBox_YS"};
	readonly List<string> messages=new List<string>();
	readonly System.Windows.Forms.Timer closer=new System.Windows.Forms.Timer();
	DialogResult answer=DialogResult.Cancel;	// OK presses the accept button; else the box is closed.
	Form1 form;

	public Form1Tests()
	{
		// Message boxes and the Save dialog are modal: answer each one, on its own thread, and keep its text.
		closer.Interval=50;
		closer.Tick+=delegate
		{
			foreach(Form box in Application.OpenForms.Cast<Form>().Where(f=>!(f is Form1)).ToArray())
			{
				FieldInfo text=box.GetType().GetField("msgbox_text",Private);
				if(text!=null)
					messages.Add((string)text.GetValue(box));
				box.BeginInvoke(answer==DialogResult.OK?new MethodInvoker(box.AcceptButton.PerformClick):box.Close);
			}
		};
		closer.Start();
		form=new Form1();
		form.Show();
	}

	public void Dispose()
	{
		form.Close();
		closer.Stop();
	}

	T Get<T>(string field)
	{
		return (T)typeof(Form1).GetField(field,Private).GetValue(form);
	}

	void Click(string handler)
	{
		typeof(Form1).GetMethod(handler,Private).Invoke(form,new object[]{form,EventArgs.Empty});
	}

	void Pump(int ms)
	{
		Wait(()=>false,ms);
	}

	bool Wait(Func<bool> done,int ms=5000)
	{
		for(DateTime end=DateTime.Now.AddMilliseconds(ms);DateTime.Now<end;Thread.Sleep(10))
		{
			if(done())
				return true;
			Application.DoEvents();
		}
		return false;
	}

	bool Shown(string message)
	{
		return messages.Contains(message);
	}

	// The test picture of NTSC input 0 in its first frame: bars 80 pixels wide, brightness steps of
	// 60 lines, and the moving band, inverted, in lines 0 to 7.
	static Color Source(int sx,int sy)
	{
		int bar=sx/80,level=255-sy/60*32,invert=sy<8?255:0;
		return Color.FromArgb((bar&2)==0?level^invert:invert,(bar&4)==0?level^invert:invert,(bar&1)==0?level^invert:invert);
	}

	// The frame the driver handed to Form1, read from its buffer: under Mono, libgdiplus reads a Bitmap
	// that wraps a 24-bit buffer as 4 bytes a pixel, so the Bitmap's own GetPixel is no witness.
	static void Assert_Frame(int width,int height,Func<int,int,Color> expected)
	{
		IntPtr buffer=IntPtr.Zero;
		uint w=0,h=0,format=0;
		Angelo.AngeloRTV_Get_Frame(0,ref buffer,ref w,ref h,ref format);
		Assert.Equal(new[]{width,height},new[]{(int)w,(int)h});
		for(int y=0;y<height;y+=7)
			for(int x=0;x<width;x+=7)
			{
				Color c=expected(x,y);
				int at=(y*width+x)*3;
				Assert.Equal(new[]{c.B,c.G,c.R},new[]{Marshal.ReadByte(buffer,at),Marshal.ReadByte(buffer,at+1),Marshal.ReadByte(buffer,at+2)});
			}
	}

	void Assert_Cropped_Shot()
	{
		Click("button_one_Click");
		Assert.True(Wait(()=>Get<TextBox>("textBox_C").Text=="1"));
		Image shown=Get<PictureBox>("pictureBox1").Image;
		Assert.Equal(new Size(384,288),shown.Size);
		Assert_Frame(384,288,(x,y)=>Source(160+(int)(x/0.8),120+(int)(y/0.8)));
		double rate=double.Parse(Get<TextBox>("textBox_rate").Text),interval=double.Parse(Get<TextBox>("textBox_interval").Text);
		Assert.InRange(interval,0.03,1.0);
		Assert.InRange(rate*interval,0.999999,1.000001);
	}

	// Every frame brings a new Bitmap: after Stop and a frame still in flight, none comes.
	void Assert_Stop_Ends_Frames()
	{
		Click("button_stop_Click");
		Pump(300);
		Image last=Get<PictureBox>("pictureBox1").Image;
		Pump(400);
		Assert.Same(last,Get<PictureBox>("pictureBox1").Image);
	}

	[Fact]
	public void Start_finds_four_ports_and_sets_the_defaults()
	{
		Assert.True(Wait(()=>Shown(" Total No. of AngeloRTV Port  = 4")));
		Assert.Equal(new[]{"160","120","480","360","0.8","0.8"},Crop_Fields.Select(t=>Get<TextBox>(t).Text));
		Assert.True(Get<RadioButton>("radioButton_callback").Checked);
	}

	[Fact]
	public void One_shot_in_callback_mode_shows_the_crop()
	{
		Assert_Cropped_Shot();
	}

	[Fact]
	public void One_shot_in_thread_mode_shows_the_crop()
	{
		Get<RadioButton>("radioButton_thread").Checked=true;
		Assert_Cropped_Shot();
	}

	[Fact]
	public void Continuous_grab_counts_until_stop()
	{
		Click("button_continue_Click");
		Assert.True(Wait(()=>int.Parse("0"+Get<TextBox>("textBox_C").Text)>=5));
		Assert_Stop_Ends_Frames();
	}

	[Fact]
	public void Auto_grabs_until_stop()
	{
		var frames=new HashSet<Image>();
		Click("button_auto_Click");
		Assert.True(Wait(()=>frames.Add(Get<PictureBox>("pictureBox1").Image) && frames.Count>4));
		Assert_Stop_Ends_Frames();
	}

	[Fact]
	public void Save_writes_tif_bmp_and_jpeg_and_nothing_when_cancelled()
	{
		string folder=Path.Combine(Path.GetTempPath(),Guid.NewGuid().ToString());
		Directory.CreateDirectory(folder);
		Environment.CurrentDirectory=folder;
		Get<SaveFileDialog>("saveFileDialog1").InitialDirectory=folder;
		Click("button_one_Click");
		Assert.True(Wait(()=>Get<TextBox>("textBox_C").Text=="1"));
		answer=DialogResult.OK;
		foreach(var type in new[]{ImageFormat.Tiff,ImageFormat.Bmp,ImageFormat.Jpeg}.Select((f,i)=>new{Format=f,Index=i+1,Name="Image."+new[]{"tif","bmp","jpg"}[i]}))
		{
			// Save is pressed on the preset name "Image", and the dialog adds the extension of the type set here.
			Get<SaveFileDialog>("saveFileDialog1").FilterIndex=type.Index;
			Click("button_save_Click");
			using(Image saved=Image.FromStream(new MemoryStream(File.ReadAllBytes(type.Name))))
			{
				Assert.Equal(type.Format.Guid,saved.RawFormat.Guid);
				Assert.Equal(new Size(384,288),saved.Size);
			}
			File.Delete(type.Name);
		}
		answer=DialogResult.Cancel;
		Click("button_save_Click");
		Assert.Empty(Directory.GetFiles(folder));
	}

	[Fact]
	public void One_shot_under_a_comma_locale_keeps_the_default_scale()
	{
		CultureInfo culture=Thread.CurrentThread.CurrentCulture;
		Thread.CurrentThread.CurrentCulture=new CultureInfo("de-DE");
		try
		{
			form.Close();
			form=new Form1();
			form.Show();
			Assert_Cropped_Shot();
		}
		finally
		{
			Thread.CurrentThread.CurrentCulture=culture;
		}
	}

	[Fact]
	public void Set_config_fills_empty_fields_and_grabs_the_corner()
	{
		foreach(string t in Crop_Fields)
			Get<TextBox>(t).Text="";
		Click("button_set_Click");
		Assert.Equal(new[]{"0","0","10","10","1","1"},Crop_Fields.Select(t=>Get<TextBox>(t).Text));
		// Form1 needs a frame width that is a multiple of four (its Bitmap's stride is width*3).
		Get<TextBox>("textBox_XA").Text="12";
		Click("button_one_Click");
		Assert.True(Wait(()=>Get<TextBox>("textBox_C").Text=="1"));
		Assert_Frame(12,10,Source);
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void Wrong_size_is_told_and_stops_the_capture(bool thread)
	{
		Get<RadioButton>("radioButton_thread").Checked=thread;
		Get<TextBox>("textBox_XS").Text="0";
		Click("button_continue_Click");
		Assert.True(Wait(()=>Shown("Wrong size by user's setting")));
		Pump(300);
		Assert.NotEqual(-200,Angelo.AngeloRTV_Capture_Start(0,0));
	}

	[Fact]
	public void Closing_while_grabbing_in_thread_mode_joins_the_worker_and_closes_the_ports()
	{
		Get<RadioButton>("radioButton_thread").Checked=true;
		Click("button_continue_Click");
		Assert.True(Wait(()=>int.Parse("0"+Get<TextBox>("textBox_C").Text)>=3));
		form.Close();
		Assert.Null(Get<Thread>("mythread"));
		Assert.NotEqual(0,Angelo.AngeloRTV_Capture_Start(0,0));
	}
}
