/*
 * Carries four display and browsing preference flags, fixed when constructed.
 */
namespace Elvevik
{
	class Preferences
	{
		public Preferences (bool use24HourClock, bool useMetricUnits, bool showArrivedDepartedFlightsInLightText, bool addAirportsIBrowseToMyAirports)
		{
			Use24HourClock     = use24HourClock;
			UseMetricUnits     = useMetricUnits;
			ShowArrivedDepartedFlightsInLightText = showArrivedDepartedFlightsInLightText;
			AddAirportsIBrowseToMyAirports = addAirportsIBrowseToMyAirports;
		}

		/// <summary>
		/// All setters are private, so changing a preference means building a new Preferences.
		/// </summary>
		public bool Use24HourClock	 { get; private set; }
		public bool UseMetricUnits 	 { get; private set; }
		public bool ShowArrivedDepartedFlightsInLightText	 { get; private set; }
		public bool AddAirportsIBrowseToMyAirports	 { get; private set; }
	}
}
