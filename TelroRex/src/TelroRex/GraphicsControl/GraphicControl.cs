/*
 * Static GDI+ helpers for degree and radian conversion, clipboard image read and write, and
 * drawing that trims text, crops, scales, maps onto three corner points, or applies a colour
 * matrix. Each draw method that changes the interpolation mode saves the caller's mode first and
 * puts it back afterwards, so the Graphics passed in keeps its setting. SaveImage reloads a file
 * and re-encodes it as JPEG at the given quality, finding the codec by MIME type through
 * GetEncoderInfo. No state is shared, since every member is static.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace TelroRex.GraphicsControl
{
	/// <summary>
	/// GraphicControl の概要の説明です。
	/// </summary>
	public class GraphicControl
	{
		public GraphicControl()
		{
		}

		public static double GetRadian( double angle )
		{
			// Divides by the degrees-per-radian factor, so 180 gives π and 90 gives about 1.5708.
			return angle / ( 180 / System.Math.PI );
		}

		public static double GetAngle( double data )
		{
			// This is the inverse of GetRadian, so π gives 180.
			return data * ( 180 / System.Math.PI );
		}

		/// <summary>
		/// クリップボードからBitmapを取り出す
		/// </summary>
		/// <returns>イメージデータ</returns>
		public static System.Drawing.Image GetClipboardImage()
		{
			// イメージデータのクリップボードからの読み込み
			IDataObject ido = System.Windows.Forms.Clipboard.GetDataObject();
			// Only Bitmap-format data is asked for, and a null from GetData passes through the
			// cast unchanged.
			return ( Image )ido.GetData( DataFormats.Bitmap );
		}

		/// <summary>
		/// クリップボードに書き込む
		/// </summary>
		/// <param name="img">書き込む画像</param>
		public static void PutClipboardImage( System.Drawing.Image img )
		{
            System.Windows.Forms.Clipboard.SetDataObject( img );
		} // PutClipboardImage

		/// <summary>
		/// はみ出る文字列を「...」で表示
		/// </summary>
		public static void DrawFitString( Graphics g, Brush b, Font font, string data, Rectangle rect, System.Drawing.StringTrimming mode )
		{
			// StringFormatのインスタンスを作成
			System.Drawing.StringFormat sf = new System.Drawing.StringFormat();
			// トリミング方法を指定する
			sf.Trimming = mode;
			// DrawStringメソッドで文字列の描画
			// 切り取られて表示
			g.DrawString( data, font, b, rect, sf );
			sf.Dispose();
		}

		/// <summary>
		/// 画像の切り出し
		/// </summary>
		public static void DrawCuttingImage( Graphics g, Bitmap img, Rectangle rect, int x, int y, System.Drawing.Drawing2D.InterpolationMode mode )
		{
			// The caller's mode is kept here so this call leaves the Graphics as it found it.
			System.Drawing.Drawing2D.InterpolationMode save_mode = g.InterpolationMode;
			g.InterpolationMode = mode;
			// 切り出し
			g.DrawImage( img, x, y, rect, GraphicsUnit.Pixel );
			g.InterpolationMode = save_mode;
		}

		/// <summary>
		/// 拡大・縮小処理（座標系）
		/// </summary>
		public static void DrawZoomingImage( Graphics g, Bitmap img, float x_per, float y_per, System.Drawing.Drawing2D.InterpolationMode mode )
		{
			System.Drawing.Drawing2D.InterpolationMode save_mode = g.InterpolationMode;
			g.InterpolationMode = mode;
			// 拡大・縮小処理
			RectangleF rect = new RectangleF( 0, 0, x_per * img.Width, y_per * img.Height );
			// The target rectangle is the image size times the factors, anchored at the origin.
			// For example, a 200×100 image with x_per 1.5 and y_per 0.5 fills 300×50.
			g.DrawImage( img, rect );
			g.InterpolationMode = save_mode;
		}

		/// <summary>
		/// 回転処理（座標系）
		/// </summary>
		public static void DrawZoomingImage( Graphics g, Bitmap img, Point p1, Point p2, Point p3, System.Drawing.Drawing2D.InterpolationMode mode )
		{
			System.Drawing.Point[] points = null;
			System.Drawing.Drawing2D.InterpolationMode save_mode = g.InterpolationMode;
			g.InterpolationMode = mode;
			// 回転処理
			// 左上・右上・左下
			points = new System.Drawing.Point[] 
			{
				p1,
				p2,
				p3
			};
			// GDI+ maps the image onto the parallelogram set by these three points, in the order
			// upper-left, upper-right, lower-left. The fourth corner is implied, so rotation, skew
			// and scale all come from where the points are placed.
			g.DrawImage( img, points );
			g.InterpolationMode = save_mode;
		}

		/// <summary>
		/// 色むらの調節
		/// </summary>
		public static void DrawColorMatrixImage( Graphics g, Bitmap img, System.Drawing.Imaging.ColorMatrix matrix )
		{
			// ImageAttributesオブジェクトの作成
			System.Drawing.Imaging.ImageAttributes ia = new System.Drawing.Imaging.ImageAttributes();
			// ColorMatrixを設定する
			ia.SetColorMatrix( matrix );
			// 合成して描画
			g.DrawImage( img, new Rectangle( 0, 0, img.Width, img.Height ), 0, 0, img.Width, img.Height, GraphicsUnit.Pixel, ia );
			ia.Dispose();
		}

        /// <summary>
        /// 画像をJPEG形式で保存
        /// </summary>
        public static void SaveImage( string fileName, int quality )
        {
			// Read from memory, so the file is not held open and a ".jpg" can be saved over itself.
			System.Drawing.Bitmap image = new System.Drawing.Bitmap( new MemoryStream( File.ReadAllBytes( fileName ) ) );
            // EncoderParametersを作成
            EncoderParameters encParams = new EncoderParameters( 1 );

            // EncoderParameterに、品質とEncoderの組み合わせを
            // 設定して、EncoderParametersの配列の最初の要素に入れる
            // 品質は引数で指定された値に設定
            EncoderParameter encParam = new EncoderParameter( System.Drawing.Imaging.Encoder.Quality, quality );
            // Only the quality parameter is passed, and the int widens to the long the JPEG
            // encoder reads, normally 0 to 100.
            encParams.Param[0] = encParam;

            // JPEG用のImageCodecInfoを取得する
            ImageCodecInfo myImageCodecInfo = GetEncoderInfo("image/jpeg");

            // 保存する
            string extension = myImageCodecInfo.FilenameExtension.Split(';')[0];
            // FilenameExtension is a semicolon list of patterns. The first pattern is taken and
            // reduced to a lowercase extension such as ".jpg", so "photo.bmp" is written as
            // "photo.jpg".
            extension = Path.GetExtension( extension ).ToLower();
			// リネーム
			string new_name = Path.ChangeExtension( fileName, extension );
            // 保存
            image.Save( new_name, myImageCodecInfo, encParams );
            image.Dispose();
		}

        /// <summary>
        /// 指定されたMimeTypeのImageCodecInfoを探し返す
        /// </summary>
        private static ImageCodecInfo GetEncoderInfo(string mimeType)
        {
            // standard
            ImageCodecInfo[] encoders = ImageCodecInfo.GetImageEncoders();
            //find mimeType
            foreach ( ImageCodecInfo enc in encoders )
            {
                // The MIME type must match exactly, and the first matching encoder is returned.
                if ( enc.MimeType == mimeType )
                {
                    return enc;
                }
            }

            // Null is returned when no installed encoder has this MIME type.
            return null;
        }

		/// <summary>
		/// 指定された文字列から描画領域を取得する
		/// </summary>
		public static SizeF GetDrawStringRect( Graphics g, string data, Font fnt, int max_width )
		{
			System.Drawing.StringFormat sf = new System.Drawing.StringFormat();
			// The width limit makes long text wrap, so the returned height grows with each wrapped
			// line while the width stays within max_width.
			System.Drawing.SizeF rect = g.MeasureString( data, fnt, max_width, sf );
			sf.Dispose();

			return rect;
		}
	}
}
