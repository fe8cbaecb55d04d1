using System.IO.Ports;

namespace Syvidex.IO
{
    public delegate void XModemErrorEventHandler(object sender, XModemErrorEventArgs e);
	
	public delegate void XModemPacketEventHandler(object sender, XModemPacketEventArgs e);
}
