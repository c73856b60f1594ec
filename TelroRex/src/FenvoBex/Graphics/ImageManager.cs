/*
 * Works on multi-page TIFFs through GDI+. The file constructor loads an image and counts its
 * frames. SplitTiffImage writes each frame to its own TIF, and JoinTiffImages builds one
 * multi-frame file in three steps: a first Save with MultiFrame, a SaveAdd with FrameDimensionPage
 * for each further page, and a final SaveAdd with Flush. RemoveAPage and ConvertTiffFormat split
 * into TempWorkingDir and then join again, so that folder must be set first. StartSaveTiff,
 * NextSaveTiff and StopSaveTiff spread the same three steps over separate calls and keep the
 * encoder, parameters and container bitmap in fields between them.
 */
using System;
using System.Collections;

using System.Drawing;
using System.Drawing.Imaging;
using System.IO;


namespace FenvoBex.Graphics
{
	/// <summary>
	/// ImageManager の概要の説明です。
	/// </summary>
	public class ImageManager : IDisposable
	{
		private string _ImageFileName ;
		private int _PageCount;
		/// <summary>
		/// Every frame operation selects frames on this one object, so the active frame left by one
		/// call is the starting state for the next.
		/// </summary>
		private Image image;
		private string _TempWorkingDir;
		/// <summary>
		/// These three fields carry a StartSaveTiff…StopSaveTiff sequence. They are null until
		/// StartSaveTiff runs, and StopSaveTiff clears the bitmap and parameters but not the
		/// encoder.
		/// </summary>
		private Encoder multi_enc = null;
		private EncoderParameters multi_enc_param = null;
		private Bitmap multi_pages = null;
		public ImageManager(string imageFileName)
		{
			_ImageFileName = imageFileName;
			// Image.FromFile keeps the file open for as long as the image lives, and Dispose
			// releases it.
			image = Image.FromFile(_ImageFileName);
			GetPageCount();
		}

		/// <summary>
		/// Loads nothing, so PageCount stays 0 and only the methods that do not read image are
		/// usable.
		/// </summary>
		public ImageManager()
		{
		}

		private void GetPageCount()
		{
			// The first frame dimension, which is pages for a TIFF, is used to count frames, so a
			// three-page file gives 3.
			System.Guid objGuid = image.FrameDimensionsList[0];
			FrameDimension objDimension = new FrameDimension(objGuid);
			_PageCount=image.GetFrameCount(objDimension);  
		}

		private string GetFileNameStartString(string strFullName)
		{
			// Takes the text between the last directory separator and the last dot. For example,
			// on Windows "C:\scan\doc.tif" gives point 11 and delimeter 7, so Substring(8, 3) returns "doc".
			int point=_ImageFileName.LastIndexOf(".");
			int delimeter=_ImageFileName.LastIndexOf(Path.DirectorySeparatorChar);
			return _ImageFileName.Substring(delimeter+1,point-delimeter-1);
		}

		/// <summary>
		/// Tiff画像を分割して一時フォルダに格納
		/// </summary>
		/// <param name="outPutDirectory">一時フォルダ</param>
		/// <returns></returns>
		public ArrayList SplitTiffImage(string outPutDirectory,EncoderValue format)
		{
			// Page files are named folder, base name, zero-based page index and ".TIF", so C:\tmp
			// with doc.tif gives C:\tmp\doc0.TIF, C:\tmp\doc1.TIF and so on.
			string newFile=outPutDirectory+Path.DirectorySeparatorChar + this.GetFileNameStartString(_ImageFileName);
			ArrayList files=new ArrayList();
			try
			{
				System.Guid objGuid = image.FrameDimensionsList[0];
				FrameDimension objDimension = new FrameDimension(objGuid);
				EncoderParameters encoderParameters;
				Encoder compressEncoder = Encoder.Compression;
				int index=0;
				//イメージをファイルに分割して保存
				for(int savepage=0;savepage < _PageCount;savepage++)
				{
					// index and savepage advance together, so each pass selects the frame it then
					// saves on its own.
					image.SelectActiveFrame(objDimension, index);
			
					// 格納用　EncoderParametersクラスの宣言
					encoderParameters = new EncoderParameters(1);

					// パラメータを保存
					encoderParameters.Param[0] = new EncoderParameter(compressEncoder, (long)format);

					// 画像の形式、圧縮率　についての情報を取得
					ImageCodecInfo info = GetEncoderInfo("image/tiff"); 

					string temp=newFile+savepage.ToString()+".TIF";
					//指定した形式、圧縮率で保存
					image.Save(temp, info, encoderParameters);
					// Paths are collected in page order, which the join step keeps.
					files.Add(temp);
					index++;
				}
			}
			catch(Exception)
			{
				// Pages written before a failure stay on disk.
				throw;
			}
			return files;
		}

		/// <summary>
		/// Tiff画像を結合
		/// </summary>
		/// <param name="imageFiles"></param>
		/// <param name="outFile"></param>
		public void JoinTiffImages(string[] imageFiles, string outFile,EncoderValue compressEncoder)
		{
			try
			{
				// One input is copied as it is, overwriting outFile, so its compression is not
				// changed. An empty array skips the loop and writes nothing.
				if(imageFiles.Length==1)
				{
					System.IO.File.Copy(imageFiles[0],outFile,true);
					return;
				}
				EncoderParameters encoderParameters;
				ImageCodecInfo info;

				Encoder saveEncoder;
				Bitmap imgOutput = null;
				int index=0;

				//
				// パラメータの Encoder クラスのメンバを初期化
				//
				saveEncoder = Encoder.SaveFlag;

				encoderParameters = new EncoderParameters(2);

				// SaveFlag starts as MultiFrame for the first Save, while Compression applies to
				// every frame.
				encoderParameters.Param[0] = new EncoderParameter(saveEncoder, (long)EncoderValue.MultiFrame);
				encoderParameters.Param[1] = new EncoderParameter(Encoder.Compression, (long)compressEncoder);

				// マルチページTIFFファイルにデータを格納（最初に開いた）画像を格納
				info = GetEncoderInfo("image/tiff");

				foreach(string fileName in imageFiles)
				{
					if(index==0)
					{
						// The first file's bitmap becomes the container: it is saved to outFile
						// and every later page is appended to it.
						imgOutput = (Bitmap)Bitmap.FromFile(fileName);
						// マルチページTIFFファイルに保存（最初の画像ファイル）
						imgOutput.Save(outFile, info, encoderParameters);  
					}
					else
					{
						// 「FrameDimensionPage」パラメータを変更
						encoderParameters.Param[0] = new EncoderParameter(saveEncoder, (long)EncoderValue.FrameDimensionPage);
						// 残りの画像に使用する
						Bitmap imgTemp = (Bitmap)Image.FromFile(fileName);  

						// マルチページTIFFファイルに残りの画像データを格納
						imgOutput.SaveAdd(imgTemp, encoderParameters);  
						imgTemp.Dispose();
					}

					// パラメータの変更を「最終のフレーム」に指定して
					// マルチページＴＩＦＦファイルに格納
					if(index==imageFiles.Length-1)
					{
						// Flush closes the file right after the last page, and the container is
						// released. For three files, index 0 saves, indexes 1 and 2 append, and
						// Flush follows at index 2.
						encoderParameters.Param[0] = new EncoderParameter(saveEncoder, (long)EncoderValue.Flush);
						imgOutput.SaveAdd(encoderParameters);
						imgOutput.Dispose();
					}

					index++;
				}

			}
			catch (Exception)
			{
                throw;
			}
		}

		/// <summary>
		/// Returns false on any failure instead of throwing.
		/// </summary>
		public bool StartSaveTiff(string in_name,string out_name, EncoderValue compress)
		{
			bool ret=true;
			try
			{
				multi_enc = System.Drawing.Imaging.Encoder.SaveFlag;

				multi_enc_param = new EncoderParameters(2);

				multi_enc_param.Param[0] = new EncoderParameter(multi_enc, (long)EncoderValue.MultiFrame);
				multi_enc_param.Param[1] = new EncoderParameter(Encoder.Compression, (long)compress);

				// マルチページTIFFファイルにデータを格納（最初に開いた）画像を格納
				ImageCodecInfo info = GetEncoderInfo("image/tiff");

				// The loaded bitmap stays in multi_pages as the container that NextSaveTiff
				// appends to and StopSaveTiff flushes and disposes.
				multi_pages = (System.Drawing.Bitmap)System.Drawing.Image.FromFile(in_name);
				// マルチページTIFFファイルに保存（最初の画像ファイル）
				multi_pages.Save(out_name, info, multi_enc_param);
			}catch{
				ret = false;
			}finally{
			}
			return ret;
		}

		/// <summary>
		/// Without a prior successful StartSaveTiff the null fields raise an exception here, and
		/// the call returns false.
		/// </summary>
		public bool NextSaveTiff(string in_name)
		{
			bool ret=true;
			Bitmap tmp = null;
			try
			{
				// 「FrameDimensionPage」パラメータを変更
				multi_enc_param.Param[0] = new EncoderParameter(multi_enc, (long)EncoderValue.FrameDimensionPage);
				// 残りの画像に使用する
				tmp = (Bitmap)System.Drawing.Image.FromFile(in_name);  

				// マルチページTIFFファイルに残りの画像データを格納
				multi_pages.SaveAdd(tmp, multi_enc_param);

			}catch{
				ret = false;
			}finally{
				// SaveAdd has already encoded the page (or failed), so it can be released at once.
				if(tmp != null)
					tmp.Dispose();
			}
			return ret;
		}

		public bool StartSaveTiff( Image img ,string out_name, EncoderValue compress )
		{
			// 画像を結合する場合は以下の手順を使用する
			// StartSaveTiffのimgに最初の画像を設定する
			// 以後NextSaveTiffのimgに次の画像を設定する
			// StopSaveTiffで終了する
			bool ret=true;
			try
			{
				multi_enc = System.Drawing.Imaging.Encoder.SaveFlag;

				multi_enc_param = new EncoderParameters(2);

				multi_enc_param.Param[0] = new EncoderParameter(multi_enc, (long)EncoderValue.MultiFrame);
				multi_enc_param.Param[1] = new EncoderParameter(Encoder.Compression, (long)compress);

				// マルチページTIFFファイルにデータを格納（最初に開いた）画像を格納
				ImageCodecInfo info = GetEncoderInfo("image/tiff");

				// A clone becomes the container, so the caller keeps its own image, and the clone
				// is disposed by StopSaveTiff.
				multi_pages = (Bitmap)img.Clone();
				// マルチページTIFFファイルに保存（最初の画像ファイル）
				multi_pages.Save( out_name, info, multi_enc_param );
			}catch{
				ret = false;
			}finally{
			}
			return ret;
		}

		/// <summary>
		/// img is cast to Bitmap, so any other Image type makes this return false. img is not
		/// disposed and stays the caller's.
		/// </summary>
		public bool NextSaveTiff( Image img )
		{
			bool ret=true;
			try
			{
				// 「FrameDimensionPage」パラメータを変更
				multi_enc_param.Param[0] = new EncoderParameter(multi_enc, (long)EncoderValue.FrameDimensionPage);

				// マルチページTIFFファイルに残りの画像データを格納
				multi_pages.SaveAdd((Bitmap)img, multi_enc_param);
			}catch{
				ret = false;
			}finally{
			}
			return ret;
		}

		public bool StopSaveTiff()
		{
			bool ret=true;
			try
			{
				// Flush ends the file, then the container and parameters are released so a new
				// StartSaveTiff can follow. A second call finds them null and returns false.
				multi_enc_param.Param[0] = new EncoderParameter(multi_enc, (long)EncoderValue.Flush);
				multi_pages.SaveAdd(multi_enc_param);
				multi_pages.Dispose();
				multi_pages = null;
				multi_enc_param.Dispose();
				multi_enc_param = null;

			}catch{
				ret = false;
			}finally{
			}
			return ret;
		}

		/// <summary>
		/// Tiff画像を結合
		/// </summary>
		/// <param name="imageFiles"></param>
		/// <param name="outFile"></param>
		public void JoinTiffImages(ArrayList imageFiles, string outFile,EncoderValue compressEncoder)
		{
			try
			{
				// Same sequence as the array form, over path strings.
				if(imageFiles.Count==1)
				{
					System.IO.File.Copy((string)imageFiles[0],outFile,true);
					return;
				}
				EncoderParameters encoderParameters;
				ImageCodecInfo info;

				Encoder saveEncoder;
				Bitmap imgOutput = null;
				int index=0;

				//
				// パラメータの Encoder クラスのメンバを初期化
				//
				saveEncoder = Encoder.SaveFlag;

				encoderParameters = new EncoderParameters(2);

				encoderParameters.Param[0] = new EncoderParameter(saveEncoder, (long)EncoderValue.MultiFrame);
				encoderParameters.Param[1] = new EncoderParameter(Encoder.Compression, (long)compressEncoder);

				// マルチページTIFFファイルにデータを格納（最初に開いた）画像を格納
				info = GetEncoderInfo("image/tiff");

				foreach(string fileName in imageFiles)
				{
					if(index==0)
					{
						imgOutput = (Bitmap)Bitmap.FromFile(fileName);
						// マルチページTIFFファイルに保存（最初の画像ファイル）
						imgOutput.Save(outFile, info, encoderParameters);  
					}
					else
					{
						// 「FrameDimensionPage」パラメータを変更
						encoderParameters.Param[0] = new EncoderParameter(saveEncoder, (long)EncoderValue.FrameDimensionPage);
						// 残りの画像に使用する
						Bitmap imgTemp = (Bitmap)Image.FromFile(fileName);  

						// マルチページTIFFファイルに残りの画像データを格納
						imgOutput.SaveAdd(imgTemp, encoderParameters);  
						imgTemp.Dispose();
					}

					// パラメータの変更を「最終のフレーム」に指定して
					// マルチページＴＩＦＦファイルに格納
					if(index==imageFiles.Count-1)
					{
						encoderParameters.Param[0] = new EncoderParameter(saveEncoder, (long)EncoderValue.Flush);
						imgOutput.SaveAdd(encoderParameters);
						imgOutput.Dispose();
					}

					index++;
				}

				
			}
			catch (Exception)
			{
                throw;
			}
		}

		/// <summary>
		/// Tiffからページを削除
		/// </summary>
		/// <param name="pageNumber">削除するページ番号</param>
		/// <param name="compressEncoder">圧縮フォーマット</param>
		/// <param name="strFileName">新しいファイル名</param>
		public void RemoveAPage(int pageNumber, EncoderValue compressEncoder,string strFileName)
		{
			try
			{
				ArrayList files=SplitTiffImage(_TempWorkingDir,compressEncoder);
				// The name is rebuilt exactly as SplitTiffImage builds it, so both formats must
				// change together.
				string fileToDelete=string.Format("{0}{3}{1}{2}.TIF",this._TempWorkingDir,this.GetFileNameStartString(this._ImageFileName),pageNumber,Path.DirectorySeparatorChar);
				// ArrayList.Remove compares the strings by value. Page 1 of a three-page doc.tif
				// leaves doc0 and doc2, and a number with no match removes nothing, so every page
				// is joined.
				files.Remove(fileToDelete);
				this.JoinTiffImages(files,strFileName,compressEncoder);
			}
			catch(Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Get Encoder Informaton
		/// </summary>
		/// <param name="mimeType"></param>
		/// <returns></returns>
		private ImageCodecInfo GetEncoderInfo(string mimeType)
		{
			ImageCodecInfo[] encoders;
			encoders = ImageCodecInfo.GetImageEncoders();
			
			for (int j=0;j<encoders.Length;j++)
			{
				if (encoders[j].MimeType == mimeType)
				{
					return encoders[j];
				}
			}

			// Unlike the static lookup in GraphicControl, a missing codec throws here.
			throw new Exception(mimeType + " mime type not found in ImageCodecInfo");
		}

		/// <summary>
		/// 特定ページのTiffイメージを返す
		/// </summary>
		/// <param name="pageNumber"></param>
		/// <returns></returns>
		public Image GetSpecificPage(int pageNumber)
		{
			MemoryStream ms=null;
			Image ret = null;
			try
			{
				// pageNumber is zero-based. The frame is re-encoded as BMP and read back as a
				// separate single-frame image. On success the stream is left open, since an image
				// from FromStream needs its stream for its lifetime.
				ms=new MemoryStream();
				System.Guid objGuid = image.FrameDimensionsList[0];
				FrameDimension objDimension = new FrameDimension(objGuid);
				image.SelectActiveFrame(objDimension, pageNumber);
				image.Save(ms,System.Drawing.Imaging.ImageFormat.Bmp);
				ret = System.Drawing.Image.FromStream(ms);
				return ret;
			}
			catch(Exception)
			{
				if(ms != null)
					ms.Close();
				if(ret != null)
					ret.Dispose();
				throw;	
			}
		}

		/// <summary>
		/// Tiffの圧縮形式を変更する
		/// </summary>
		/// <param name="strNewImageFileName">新しいイメージファイル名</param>
		/// <param name="compressEncoder">圧縮フォーマット</param>
		public void ConvertTiffFormat(string strNewImageFileName,EncoderValue compressEncoder)
		{
			// Re-encodes every page with compressEncoder, and the split page files stay in
			// TempWorkingDir.
			ArrayList files=SplitTiffImage(_TempWorkingDir,compressEncoder);
			JoinTiffImages(files,strNewImageFileName,compressEncoder);
		}

		#region プロパティ
		public string ImageFileName
		{
			get
			{
				return _ImageFileName;
			}
			set
			{
				// Setting this does not reload image or PageCount. It only changes the base name
				// used for split files.
				_ImageFileName = value;
			}
		}
		public string TempWorkingDir
		{
			get
			{
                return _TempWorkingDir;
			}
			set
			{
				_TempWorkingDir=value;
			}
		}
		public int PageCount
		{
			get
			{
				// Only the file constructor sets this value.
				return _PageCount;
			}
		}
		#endregion

		#region Dispose
		/// <summary>
		/// Disposing image also frees the file kept open by Image.FromFile.
		/// </summary>
		public void Dispose()
		{
			if(this.image != null)
				this.image.Dispose();
			System.GC.SuppressFinalize(this);			
		}
		#endregion

	}
}
