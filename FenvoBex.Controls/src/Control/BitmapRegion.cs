/*
 * Makes a form or button take the outline of a bitmap: the top-left pixel's color counts as
 * background, every other pixel goes into a region, and that region clips the control.
 * CreateControlRegion also sets the bitmap as the background image, while CreateControlRegionOnly
 * only resizes and clips, leaving painting to the caller.
 */
using System.Drawing;
using System.Windows.Forms;

namespace FenvoBex.Control
{
	/// <summary>
	/// 图像半透明
	/// </summary>
	public class BitmapRegion
	{
		public BitmapRegion()
		{
		}

		///<summary>
		///给指定的控件和指定的图像，创建图像区域
		///</summary>
		///<param name="control">指定的控件</param>
		///<param name="bitmap">使用的图像</param>
		public static void CreateControlRegion(System.Windows.Forms.Control control,Bitmap bitmap)
		{
			if(control==null || bitmap==null)
				return;
			// Size is set before the type check, so a control that is neither a form nor a button
			// is only resized to the bitmap.
			control.Width=bitmap.Width;
			control.Height=bitmap.Height;
			if( (control is Form) )
			{
				Form f=(Form)control;
				f.Width+=15;
				f.Height+=35;

				//Form的宽度包含两个边框，这两边相当于窗体图像外铺的两层像素，加15以同时让这两层像素出现
				f.FormBorderStyle=FormBorderStyle.None;
				f.BackgroundImage=bitmap;
				System.Drawing.Drawing2D.GraphicsPath gp=CalculateControlGraphicsPath(bitmap);
				f.Region=new Region(gp);
			}
			else if ((control is Button))
			{
				Button b=(Button)control;
				b.Text="";
				b.Cursor=Cursors.Hand;
				b.BackgroundImage=bitmap;
				System.Drawing.Drawing2D.GraphicsPath gp=CalculateControlGraphicsPath(bitmap);
				b.Region=new Region(gp);
			}

		}


		///<summary>
		///给指定的控件和指定的图像，创建图像区域
		///</summary>
		///<param name="control">指定的控件</param>
		///<param name="bitmap">使用的图像</param>
		public static void CreateControlRegionOnly(System.Windows.Forms.Control control,Bitmap bitmap)
		{
			if(control==null || bitmap==null)
				return;
			control.Width=bitmap.Width;
			control.Height=bitmap.Height;
			if( (control is Form) )
			{
				Form f=(Form)control;
				//Form的宽度包含两个边框，这两边相当于窗体图像外铺的两层像素，加15以同时让这两层像素出现
				f.Width+=15;
				f.Height+=35;
				f.FormBorderStyle=FormBorderStyle.None;
				System.Drawing.Drawing2D.GraphicsPath gp=CalculateControlGraphicsPath(bitmap);
				f.Region=new Region(gp);
			}
			else if ((control is Button))
			{
				Button b=(Button)control;
				b.Text="";
				b.Cursor=Cursors.Hand;
				System.Drawing.Drawing2D.GraphicsPath gp=CalculateControlGraphicsPath(bitmap);
				b.Region=new Region(gp);
			}
		}

		///<summary>
		///计算背景图像的区域，返回的是一个GraphicsPath对象
		///</summary>
		///<param name="bitmap">使用的图像</param>
		private static System.Drawing.Drawing2D.GraphicsPath CalculateControlGraphicsPath(Bitmap bitmap)
		{
			System.Drawing.Drawing2D.GraphicsPath gp=new System.Drawing.Drawing2D.GraphicsPath();

			//加入矩形，组合成一个区域
			Color c=bitmap.GetPixel(0,0);
			// The top-left pixel is the background key: any pixel exactly equal to it, anywhere in
			// the image, is left out of the region.
			int x=0;
			for(int j=0;j<bitmap.Height;j++)
			{
				x=0;
				for(int i=0;i<bitmap.Width;i++)
				{
					if(bitmap.GetPixel(i,j)!=c)
					{
						// Each run of non-background pixels in row j becomes a one-pixel-high
						// rectangle. For example, with background at columns 0–2 and 7 and other
						// colors at 3–6, k stops at 7 and the rectangle is (3, j, 4, 1). Then i is
						// set to 7 and the loop moves on to 8, which skips nothing because column
						// 7 is background.
						x=i;
						int k=i;
						for(k=x;k<bitmap.Width;k++)
						{
							if(bitmap.GetPixel(k,j)==c)//遇到此行中的背景就退出
								break;
						}
						//添加矩形
						gp.AddRectangle(new Rectangle(x,j,k-x,1));
						i=k;//跳过中间一段
					}
				}

			}
			return gp;
		}
	}
}
