using System;
using System.Collections.Generic;
using AddinExpress.SmartTag;
using Welralin.ADialer.OfficeSmartTag;

namespace SmartTagHost
{
	/// <summary>
	/// Does Office's part for the eDial smart tag: recognizes the phone numbers in the text given on
	/// the command line, prints them, and runs "Call using eDial" on the first.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			string text = string.Join(" ", args);
			SmartTagRecognizerImpl recognizer = new SmartTagRecognizerImpl();
			SmartTagActionImpl action = new SmartTagActionImpl();
			recognizer.SmartTagInitialize("SmartTagHost");
			IList<ADXSmartTagTerm> numbers = recognizer.Recognize(text);
			foreach (ADXSmartTagTerm number in numbers)
				Console.WriteLine("phone number at {0}, length {1}: {2}", number.Start, number.Length, number.Text);
			if (numbers.Count > 0)
			{
				Console.WriteLine("Call using eDial: " + numbers[0].Text);
				action.InvokeVerb(1, numbers[0].Text);
			}
			recognizer.SmartTagFinalize();
			return numbers.Count > 0 ? 0 : 1;
		}
	}
}
