/*
 * Orders a flight list can be sorted by: departure time, arrival time, or code and number.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Util;
using Java.Lang;

namespace Elvevik
{
  enum FlightSortBy
  {
    DepartureTime,
    ArrivalTime,
    CodeAndFlightNumber
  }
}
