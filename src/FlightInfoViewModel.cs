using System;

namespace Elvevik
{
	/// <summary>
	/// A row of the My Flights list: a flight, or the separator before a new day.
	/// </summary>
	class FlightInfoViewModel
	{
		public enum Behavior { FlightInfo, DateSeparator };

		public FlightInfoViewModel(FlightInfo flightInfo)
		{
			FlightInfo = flightInfo;
			BehavesAs = Behavior.FlightInfo;
		}

		public FlightInfoViewModel(DateTime separatorDate)
		{
			SeparatorDate = separatorDate;
			BehavesAs = Behavior.DateSeparator;
		}

		public FlightInfo FlightInfo { get; private set; }

		public Behavior BehavesAs { get; private set; }

		public DateTime? SeparatorDate { get; private set; }
	}
}
