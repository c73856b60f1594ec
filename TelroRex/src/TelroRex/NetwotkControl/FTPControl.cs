/*
 * Three static ways to fetch data. The first is WebClient with a retry count. The second is
 * HttpWebRequest, which resumes an existing file with a Range request. The third is a raw TCP
 * socket that sends an ASCII request and collects the reply until the peer closes. The first two
 * write a file and return bool, and the socket form returns the bytes.
 */
using System;
using System.Text;

// FTPは以下の２つを参照
using System.Net;
using System.Net.Sockets;

// Downloadは以下のものを参照
using System.Web;
using System.Text.RegularExpressions;
using System.IO;

namespace TelroRex.NetwotkControl
{
	/// <summary>
	/// FTPControl の概要の説明です。
	/// </summary>
	public class FTPControl
	{
		public FTPControl()
		{
		}

		// WebClientを用いたダウンロード
		public static bool Download( string url, string file, int ret_count )
		{
			bool ret=false;
			int count;

			// At most ret_count attempts are made, stopping at the first success, so 0 or less
			// tries nothing and returns false.
			for( count = 0; count < ret_count; count++ )
			{
				try
				{
					WebClient myWebClient = new WebClient();
					myWebClient.DownloadFile(url,file);
					ret = true;
					break;
				}catch( Exception ){
				}
			}

			return ret;
		}

		// HttpWebRequestを用いたダウンロード
		public static bool Download( string url, string file )
		{
			bool ret_v = false;
			Stream st = null;
			FileStream stCache = null;

			try
			{
				string lastModifiedFileName = "";

				HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
				long pos;
				if (File.Exists(file)) //ファイルが存在したら、続きからダウンロード
					pos = new FileInfo(file).Length;
				else
					pos = 0;

				// The existing file length is the resume point, so a 1000-byte file asks for bytes
				// from 1000 onward.
				if ( pos > 0 )
				{
					req.AddRange( pos );
					if ( lastModifiedFileName != "" )
						req.Headers.Add("If-Range", lastModifiedFileName);
				}
				req.KeepAlive = false;
				req.Headers.Add("Pragma", "no-cache");
				req.Headers.Add("Cache-Control", "no-cache");

				HttpWebResponse res = null;
				try
				{
					res = (HttpWebResponse)req.GetResponse();
				}
					// 部分要求失敗
				catch( WebException wex )
				{
					// Any WebException, including an HTTP error status, ends the call with false.
					if( wex.Status == WebExceptionStatus.ProtocolError )
					{
						HttpWebResponse webRes = (HttpWebResponse)wex.Response;
					}
					return( ret_v );
				}
				st = res.GetResponseStream();

				stCache = new FileStream(file, FileMode.OpenOrCreate, FileAccess.Write);

				long stPos = 0;
				// Only a 206 reply keeps existing bytes, with the first offset becoming the write
				// position, so "bytes 1000-4999/5000" gives 1000. Any other status starts at 0.
				if( res.StatusCode == HttpStatusCode.PartialContent ) // 部分要求に成功した場合
				{
					string hContentRange = res.GetResponseHeader( "Content-Range" );
					Match m = Regex.Match( hContentRange,@"bytes\s+(?:(?<first>\d*)-(?<last>\d*)|\*)/(?:(?<len>\d+)|\*)");
					if( m.Groups["first"].Value == "" )
						stPos = 0;
					else
						stPos = long.Parse(m.Groups["first"].Value);

				}
				// The file is cut to the write position before appending, so a full reply replaces
				// the old content.
				stCache.SetLength(stPos);
				stCache.Position = stPos;

				int readSize;
				// ReadByte returns -1 at end of stream, so bytes are copied one at a time until
				// then.
				while( (readSize = st.ReadByte()) != -1 )
				{
					stCache.WriteByte(Convert.ToByte(readSize));
				}
				
				stCache.Close();
				st.Close();

				ret_v = true;
			}
			catch( Exception )
			{
				// A failure while the body is read still releases the file and the response.
				if( stCache != null )
					stCache.Close();
				if( st != null )
					st.Close();
				ret_v = false;
			}

			return( ret_v );
		}

		public static byte[] Download( string server, string path, string request, int port )
		{
			MemoryStream mem = null;
			Socket socket = null;
			try
			{
				ASCIIEncoding encoder = new ASCIIEncoding();
				Byte[]	requestBytes = encoder.GetBytes(request);
				// Only the first resolved address is tried.
				IPAddress ip = Dns.Resolve(server).AddressList[0];
				IPEndPoint endPoint = new IPEndPoint( ip, port );
            
				socket = new Socket( AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp );
				socket.Connect( endPoint );

				if ( socket.Connected==false )
					return( null );
            
				// ASCII encoding replaces characters outside that range.
				socket.Send( requestBytes, requestBytes.Length,0);

				mem = new MemoryStream();
				while( true )
				{
					Byte[] buffer = new Byte[256];
					int bufferSize;
					// Receive returns 0 once the peer has closed its side, which ends the loop.
					bufferSize = socket.Receive(buffer , buffer.Length , 0);
               
					// バッファサイズがゼロなら終わり
					if ( bufferSize == 0) 
					{
						break;
					}
					mem.Write( buffer, 0, bufferSize );
				}
				socket.Shutdown(SocketShutdown.Both);
				socket.Close();
			}
			catch( Exception )
			{
				if( socket != null )
					socket.Close();
				mem = null;
			}
			// null means the request failed, so a reply cut short is not returned as if whole.
			if( mem == null )
				return( null );
			return( mem.ToArray() );
		}
	}
}
