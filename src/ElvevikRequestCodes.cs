namespace Elvevik
{
	/// <summary>
	/// Request codes for the screens started for a result.
	/// </summary>
	static class ElvevikRequestCodes
	{
		public const int FlightDetails = 0;
		public const int AddFlightByFlightNumber = 1;
		public const int AirportInfo = 2;
	}
}
