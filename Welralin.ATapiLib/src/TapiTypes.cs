using System;

namespace Welralin.ATapiLib
{
	/// <summary>
	/// TAPI's message numbers (LINE_... and PHONE_...).
	/// </summary>
	public enum TapiEvent : uint
	{
		LINE_ADDRESSSTATE = 0,
		LINE_CALLINFO = 1,
		LINE_CALLSTATE = 2,
		LINE_CLOSE = 3,
		LINE_DEVSPECIFIC = 4,
		LINE_DEVSPECIFICFEATURE = 5,
		LINE_GATHERDIGITS = 6,
		LINE_GENERATE = 7,
		LINE_LINEDEVSTATE = 8,
		LINE_MONITORDIGITS = 9,
		LINE_MONITORMEDIA = 10,
		LINE_MONITORTONE = 11,
		LINE_REPLY = 12,
		LINE_REQUEST = 13,
		PHONE_BUTTON = 14,
		PHONE_CLOSE = 15,
		PHONE_DEVSPECIFIC = 16,
		PHONE_REPLY = 17,
		PHONE_STATE = 18,
		LINE_CREATE = 19,
		PHONE_CREATE = 20,
		LINE_AGENTSPECIFIC = 21,
		LINE_AGENTSTATUS = 22,
		LINE_APPNEWCALL = 23,
		LINE_PROXYREQUEST = 24,
		LINE_REMOVE = 25
	}

	/// <summary>
	/// The descriptions CTapiCall.ToString(int) gives.
	/// </summary>
	public enum ToStringType
	{
		TOSTRING_HANDLE = 0,
		TOSTRING_STATE = 1
	}

	/// <summary>
	/// Name and number of a party of a call.
	/// </summary>
	public class partnerinfo
	{
		public string name;
		public string number;

		public partnerinfo(string name, string number)
		{
			this.name = name;
			this.number = number;
		}
	}
}
