/*
 * Holds one address of a TAPI line and reads its capabilities and status through the line's
 * handles, logging to the line's log. The constructor reads the caps at once, which fills the
 * dialable address; the status is read only on request. Both reads use TAPI's variable-size
 * structures: the buffer grows to the size TAPI reports as needed, and the call is repeated.
 */
using System;
using System.Runtime.InteropServices;

using Welralin.AUtils;

namespace Welralin.ATapiLib
{
	/// <summary>
	/// CTapiAddress class: one address of a line, with its caps and status.
	/// </summary>
	public class CTapiAddress
	{
		// logging object
		internal CLog log;

		// parent line
		private CTapiLine m_line;
		// address id on the line
		private uint m_addressID;
		// address capabilities
		private lineaddresscaps m_addrCaps;
		// address status
		private lineaddressstatus m_addrStatus;
		// dialable address
		private string m_strAddress = "";

		public uint AddressID { get { return m_addressID; } }
		public string DialableAddress { get { return m_strAddress; } }

		public CTapiAddress(CTapiLine line, uint addressID)
		{
			log = line.log;
			log.Entry(CLog.TraceLevel.Verbose, "Creating CTapiAddress object ID [" + addressID + "] on line [" + line.DeviceID + "]...");
			m_line = line;
			m_addressID = addressID;
			UpdateAddressCaps();
		}

		public LineErr UpdateAddressCaps()
		{
			log.Entry(CLog.TraceLevel.Verbose, "Updating address caps for address [" + m_addressID + "] on line [" + m_line.DeviceID + "]...");
			LineErr err = LineErr.SUCCESS;
			try
			{
				m_addrCaps = new lineaddresscaps();
				// Starts with the fixed part plus 1024 bytes of room for the variable strings TAPI
				// appends after the structure.
				uint allocSize = (uint)Marshal.SizeOf(m_addrCaps) + 1024;
				bool bQuit = false;
				while (!bQuit)
				{
					IntPtr pBuffer = Marshal.AllocHGlobal((int)allocSize);
					m_addrCaps.dwTotalSize = allocSize;
					Marshal.StructureToPtr(m_addrCaps, pBuffer, true);

					err = Tapi32.lineGetAddressCaps(m_line.TapiAppl.Handle, m_line.DeviceID, m_addressID,
						m_line.NegotiatedApiVersion, m_line.NegotiatedExtVersion, pBuffer);
					// Copies the fixed header back so dwNeededSize and the string offset can be
					// checked.
					Marshal.PtrToStructure(pBuffer, m_addrCaps);

					if (err == LineErr.SUCCESS)
					{
						// When TAPI reports dwNeededSize of, say, 3000 bytes against a smaller
						// allocSize, this pass frees its buffer and the loop calls again with
						// exactly 3000.
						if (m_addrCaps.dwNeededSize <= allocSize)
						{
							// dwAddressOffset counts from the start of the buffer, so the string
							// is read before the buffer is freed. With a size of zero the address
							// keeps its previous value.
							if (m_addrCaps.dwAddressSize > 0)
								m_strAddress = Tapi32.GetString(new IntPtr(pBuffer.ToInt64() + m_addrCaps.dwAddressOffset),
									(int)m_addrCaps.dwAddressSize, StringFormat.STRINGFORMAT_UNICODE);
							log.Entry(CLog.TraceLevel.Verbose, "...dialable address [" + m_strAddress + "]");
							bQuit = true;
						}
						else
							allocSize = m_addrCaps.dwNeededSize;
					}
					else
					{
						log.Entry(CLog.TraceLevel.Error, "...failed to get address caps. Error code: [" + err + "]");
						bQuit = true;
					}
					Marshal.FreeHGlobal(pBuffer);
				}
			}
			catch (Exception e)
			{
				log.Exception(e);
				// Exceptions are logged and turned into LINEERR_OPERATIONFAILED rather than
				// thrown.
				err = LineErr.LINEERR_OPERATIONFAILED;
			}
			return err;
		}

		public LineErr UpdateAddressStatus()
		{
			log.Entry(CLog.TraceLevel.Verbose, "Updating address status for address [" + m_addressID + "] on line [" + m_line.DeviceID + "]...");
			LineErr err = LineErr.SUCCESS;
			try
			{
				m_addrStatus = new lineaddressstatus();
				uint allocSize = (uint)Marshal.SizeOf(m_addrStatus) + 1024;
				bool bQuit = false;
				while (!bQuit)
				{
					IntPtr pBuffer = Marshal.AllocHGlobal((int)allocSize);
					m_addrStatus.dwTotalSize = allocSize;
					Marshal.StructureToPtr(m_addrStatus, pBuffer, true);

					// Unlike the caps, the status is requested through the line's own handle, not
					// the application handle and device ID.
					err = Tapi32.lineGetAddressStatus(m_line.Handle, m_addressID, pBuffer);
					Marshal.PtrToStructure(pBuffer, m_addrStatus);

					if (err == LineErr.SUCCESS && m_addrStatus.dwNeededSize > allocSize)
						allocSize = m_addrStatus.dwNeededSize;
					else
					{
						if (err != LineErr.SUCCESS)
							log.Entry(CLog.TraceLevel.Error, "...failed to get address status. Error code: [" + err + "]");
						bQuit = true;
					}
					Marshal.FreeHGlobal(pBuffer);
				}
			}
			catch (Exception e)
			{
				log.Exception(e);
				err = LineErr.LINEERR_OPERATIONFAILED;
			}
			return err;
		}
	}
}
