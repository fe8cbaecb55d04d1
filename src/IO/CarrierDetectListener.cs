using System;
using System.IO.Ports;

namespace Syvidex.IO
{
	public class CarrierDetectListener
	{
		private SerialPort port;
		private DateTime lastsignaltime;
		private int noisedelaytime;

		public CarrierDetectListener(string portname)
		{
			lastsignaltime = new DateTime(0);
			noisedelaytime = 500; // half a second
			port = new SerialPort(portname);
			port.PinChanged += new SerialPinChangedEventHandler(port_PinChanged);
		}

		private void port_PinChanged(object sender, SerialPinChangedEventArgs e)
		{
			// Only transitions to CD holding count. Any within noisedelaytime milliseconds of the
			// last reported one are dropped. lastsignaltime starts at 0, so the first always
			// fires. SerialPort raises PinChanged on a secondary thread.
			if (Signal != null && e.EventType == SerialPinChange.CDChanged && port.CDHolding)
			{
				DateTime now = DateTime.Now;
				TimeSpan t = now - lastsignaltime;
				if (t > new TimeSpan(0,0,0,0,noisedelaytime))
				{
					Signal(this);
					lastsignaltime = now;
				}
			}
		}
		
		public void Open()
		{
			port.Open();
			port.BreakState = true;		// turn on the modem transmit pin (not the break), so that we fool the modem into thinking our computer is still on.
		}
		
		public void Close()
		{
			port.Close();
		}
		
		/// <summary>
		/// In milliseconds; the default is 500.
		/// </summary>
		public int NoiseDelayTime
		{
			get
			{
				return noisedelaytime;
			}
			set
			{
				noisedelaytime = value;
			}
		}
		
		public event CarrierDetectSignalEventHandler Signal;
	}
}
