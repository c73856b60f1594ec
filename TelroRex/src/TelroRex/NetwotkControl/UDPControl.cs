/*
 * Sends or receives one UDP multicast datagram per call for the group address and port set at
 * construction, opening and closing a UdpClient each time.
 */
using System.Net;
using System.Net.Sockets;

namespace TelroRex.NetwotkControl
{
	/// <summary>
	/// UDPControl の概要の説明です。
	/// </summary>
	public class UDPControl
	{
		private string m_address = null;
		private int m_port = 0;

		public UDPControl( string address, int port)
		{
			m_address = address;
			m_port = port;
		}

		// MULTICASTで受信する
		public byte[] UDPMulticastListen()
		{
			IPAddress multIp = IPAddress.Parse( m_address );

			byte[] recv = null;

			UdpClient udp = null;

			// Bound to the group's port; not connected, since a connected socket takes only
			// datagrams whose source is the group address, which no sender has.
			udp = new UdpClient( m_port );
			try
			{
				IPEndPoint ipep = new IPEndPoint( multIp, m_port );
				udp.JoinMulticastGroup( multIp );
				// Receive blocks until a datagram arrives.
				recv = udp.Receive( ref ipep );
			}
			finally
			{
				udp.Close();
			}

			return( recv );
		}
		// MESSAGEの送信を行う
		public bool UDPMulticastSend( byte[] message )
		{
			bool ret_v = false;

			IPAddress multIp = IPAddress.Parse( m_address );	

			UdpClient udp = null;

			udp = new UdpClient();
			try
			{
				IPEndPoint ipep = new IPEndPoint( multIp, m_port );
				// The whole array goes as one datagram, and true is returned whenever no exception
				// is thrown.
				udp.Send( message, message.Length, ipep );
			}
			finally
			{
				udp.Close();
			}

			ret_v = true;

			return( ret_v );
		}

	}
}
