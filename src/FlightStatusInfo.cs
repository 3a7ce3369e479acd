/*
 * Computes and stores a flight's display status, sub status text, delay minutes and badge colors,
 * deriving them in FromStatus from a reported status and two FlightTimeInfo objects. FromToken and
 * FromFlight feed FromStatus from JSON or an AirportFlight, SetDivertedAirportCode overwrites the
 * sub status afterwards, and Read and Write keep the values in a signature- and version-headed
 * binary record.
 */
using System;
using System.IO;

using Android.Graphics;

using Newtonsoft.Json.Linq;

using Elvevik.Utility;

namespace Elvevik
{
	class FlightStatusInfo
	{
		public const int DelayGraceMinutes = 10;
		const string Signature = "fsi";
		const int Version = 1;

		FlightStatusInfo() { }

		public string Status    { get; private set; }
		public string SubStatus { get; private set; }
		public Color  StatusBkgColor { get; private set; }
		public Color  StatusColor    { get; private set; }
		public int    DepartureDelayMinutes { get; private set; }
		public int    ArrivalDelayMinutes   { get; private set; }


		/// <summary>
		/// Returns null when the token lookup throws; a missing status also ends in null through
		/// FromStatus.
		/// </summary>
		public static FlightStatusInfo FromToken (JToken token, FlightTimeInfo departureTime, FlightTimeInfo arrivalTime)
		{
			try
			{
				string status = JsonHelper.GetProperty (token, "status");
				return FromStatus (status, departureTime, arrivalTime);
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Builds a FlightInfo just to get offset-adjusted times, then recomputes from the status
		/// that constructor already derived.
		/// </summary>
		public static FlightStatusInfo FromFlight (AirportFlight flight)
		{
			FlightInfo flightInfo = new FlightInfo (flight);
			return FromStatus (flightInfo.Status.Status, flightInfo.DepartureTime, flightInfo.ArrivalTime);
		}

		/// <summary>
		/// Any exception, such as a null status or a null time object, makes this return null
		/// rather than throw.
		/// </summary>
		public static FlightStatusInfo FromStatus (string status, FlightTimeInfo departureTime, FlightTimeInfo arrivalTime)
		{
			try
			{
				string subStatus  = null;
				int    depDelayMins = 0;
				int    arrDelayMins = 0;
			
				// Get the departure and arrival delay minutes.
				status = status.Replace ("Cancelled", "Canceled");
				status = status.Replace ("CANCELED", "Canceled");
				status = status.Replace ("CANCELLED", "Canceled");
				status = status.Replace ("DIVERTED", "Diverted");
				if ((status == "Canceled") || (status == "Diverted"))
				{
					subStatus = "Contact airline for more information";
				}
				else
				{	
					// Times override the reported status in order: actual arrival, actual
					// departure, scheduled departure, then estimated departure alone; with none,
					// the reported text and "On time" stay.
					subStatus = "On time";
					if (arrivalTime.Actual != null)
					{
						status = "Arrived";
						if (arrivalTime.Scheduled != null)
						{	
							arrDelayMins = (int) (arrivalTime.Actual.Value - arrivalTime.Scheduled.Value).TotalMinutes;
							if (arrDelayMins > DelayGraceMinutes)
							{
								subStatus = String.Format ("Arrived {0} late", DateTimeHelper.MinutesToHoursAndMins (arrDelayMins));
							}
						}
					}
					else if (departureTime.Actual != null)
					{
						status = "En-route";					
						if (arrivalTime.Estimated != null)
						{
							if (arrivalTime.Scheduled != null)
							{	
								arrDelayMins = (int) (arrivalTime.Estimated.Value - arrivalTime.Scheduled.Value).TotalMinutes;
							}
						}
						if (departureTime.Scheduled != null)
						{	
							depDelayMins = (int) (departureTime.Actual.Value - departureTime.Scheduled.Value).TotalMinutes;
						}
						// Arrival delay wins over departure delay for the text, e.g. departed 30
						// minutes late but expected 5 minutes late gives the departure message,
						// since 5 is within the grace.
						if (arrDelayMins > DelayGraceMinutes)
						{
							subStatus = String.Format ("Arriving {0} late", DateTimeHelper.MinutesToHoursAndMins (arrDelayMins));
						}
						else if (depDelayMins > DelayGraceMinutes)
						{
							subStatus = String.Format ("Departed {0} late", DateTimeHelper.MinutesToHoursAndMins (depDelayMins));
						}
					}
					else if (departureTime.Scheduled != null)
					{
						status = "Scheduled";
						if (departureTime.Estimated != null)
						{
							depDelayMins = (int) (departureTime.Estimated.Value - departureTime.Scheduled.Value).TotalMinutes;
							if (depDelayMins > DelayGraceMinutes)
							{
								subStatus = String.Format ("Departure delayed {0}", DateTimeHelper.MinutesToHoursAndMins (depDelayMins));
							}
						}
					}
					else if (departureTime.Estimated != null)
					{
						status = "Scheduled";
					}
				}
				
				// Pick the colors based on the current status.
				Color statusBkgColor = ColorHelper.Grey;
				Color statusColor    = ColorHelper.Grey;
				switch (status)
				{
					case "Canceled":
					case "Diverted":
						statusBkgColor = ColorHelper.Red;
						statusColor = ColorHelper.ParseColor ("#F0F0F0");
						break;

					case "Scheduled":
						// Scheduled flights are colored by departure delay and the flying or
						// landed states by arrival delay only, so that en-route example stays
						// green.
						statusBkgColor = (depDelayMins > DelayGraceMinutes) ? ColorHelper.Yellow : ColorHelper.Grey;
						statusColor = ColorHelper.ParseColor ("#404040");
						break;

					case "Departed":
					case "En-route":
					case "Arrived":
						statusBkgColor = (arrDelayMins > DelayGraceMinutes) ? ColorHelper.Yellow : ColorHelper.Green;
						statusColor    = (arrDelayMins > DelayGraceMinutes) ? ColorHelper.ParseColor ("#303030") : ColorHelper.ParseColor ("#F0F0F0");
						break;
				}
				
				return new FlightStatusInfo
				{
					Status    = status,
					SubStatus = subStatus,
					StatusBkgColor = statusBkgColor,
					StatusColor    = statusColor,
					ArrivalDelayMinutes = arrDelayMins,
					DepartureDelayMinutes = depDelayMins,
				};
			} 
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Replaces whatever sub status FromStatus chose, e.g. codes A and B give "From A to B";
		/// status and colors are unchanged.
		/// </summary>
		public void SetDivertedAirportCode (string originalDestinationCode, string divertedCode)
		{
			SubStatus = String.Format ("From {0} to {1}", originalDestinationCode, divertedCode);
		}

		/// <summary>
		/// Reads in the order Write writes: two strings, two colors, then departure and arrival
		/// delay; failures are rethrown wrapped.
		/// </summary>
		public static FlightStatusInfo Read (BinaryReader br)
		{
			try
			{
				// Verify the signature.
				if (!br.ReadString().Equals (Signature)) throw new Exception ("An invalid flight status information signature was detected.");

				// Verify the version.
				int version = br.ReadInt32();
				if (version > Version) throw new Exception ("An unsupported flight status information version was detected.");

				// Read the flight.
				return new FlightStatusInfo
				{
					Status        = br.ReadString(),
					SubStatus     = br.ReadString(),
					StatusBkgColor = new Color (br.ReadInt32()),
					StatusColor    = new Color (br.ReadInt32()),
					DepartureDelayMinutes = br.ReadInt32(),
					ArrivalDelayMinutes   = br.ReadInt32(),
				};
			}
			catch (Exception ex)
			{
				throw new Exception ("An error occured reading a flight status information.", ex);
			}
		}

		public void Write (BinaryWriter bw)
		{
			try
			{
				bw.Write (Signature);
				bw.Write (Version);
				bw.Write ((Status == null) ? String.Empty : Status);
				bw.Write ((SubStatus == null) ? String.Empty : SubStatus);
				// Colors are stored as ARGB integers and rebuilt with new Color(int) in Read.
				bw.Write (StatusBkgColor.ToArgb());
				bw.Write (StatusColor.ToArgb());
				bw.Write (DepartureDelayMinutes);
				bw.Write (ArrivalDelayMinutes);
			}
			catch (Exception ex)
			{
				throw new Exception ("An error occured writing the flight status information.", ex);
			}
		}

		public FlightStatusInfo Clone()
		{
			FlightStatusInfo newInfo = (FlightStatusInfo) this.MemberwiseClone();
			// Shallow copy, with each color rebuilt from its int value.
			newInfo.StatusBkgColor = new Color ((int) StatusBkgColor);
			newInfo.StatusColor    = new Color ((int) StatusColor);
			return newInfo;
		}
	}
}
