/*
 * Shows an airport's weather in eight labels, choosing metric or imperial fields on each call.
 * Initialize inflates the weather layout and caches the labels once per construction. Update turns
 * each nullable reading into text with its unit. It writes "N/A" for a null weather object, a
 * missing value or an empty string, so every label is overwritten on every call.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.OS;

namespace Elvevik
{
    internal class AirportWeatherControl : RelativeLayout
    {
        TextView _lblTemp,_lblDewpoint, _lblSkies, _lblHumidity, _lblVisibility, _lblPressure, _lblWindDescription, _lblWindDirectionSpeed;

        /// <summary>
        /// Chains with null attributes so Initialize runs once.
        /// </summary>
        public AirportWeatherControl(Context context) : this(context, null)
        {
        }

        public AirportWeatherControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public AirportWeatherControl(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Initialize();
        }

        /// <summary>
        /// A metric value of true picks the Celsius, km, millibar and kph fields; false picks
        /// Fahrenheit, miles, inches and mph. Humidity and the two text fields are the same either
        /// way.
        /// </summary>
        public void Update(AirportWeather weather, bool metric)
        {
            string notAvailable = "N/A";
            // Reused as scratch for each nullable reading in turn; every block assigns it before
            // reading it.
            int? value;

            if (weather == null)
            {
                _lblTemp.Text = notAvailable;
                _lblDewpoint.Text = notAvailable;
                _lblSkies.Text = notAvailable;
                _lblHumidity.Text = notAvailable;
                _lblVisibility.Text = notAvailable;
                _lblPressure.Text = notAvailable;
                _lblWindDescription.Text = notAvailable;
                _lblWindDirectionSpeed.Text = notAvailable;
            }
            else
            {
                // For example, metric with TempC 21 gives "21°C"; imperial with TempF null gives
                // "N/A".
                value = metric ? weather.TempC : weather.TempF;
                if(value.HasValue)
                {
                    _lblTemp.Text = string.Format("{0}°{1}", value.Value, metric ? "C" : "F");
                }
                else
                {
                    _lblTemp.Text = notAvailable;
                }

                value = metric ? weather.DewPointC : weather.DewPointF;
                if (value.HasValue)
                {
                    _lblDewpoint.Text = string.Format("{0}°{1}", value.Value, metric ? "C" : "F");
                }
                else
                {
                    _lblDewpoint.Text = notAvailable;
                }

                // Sky condition is a free-text string shown as given.
                if (!string.IsNullOrEmpty(weather.SkyCondition))
                {
                    _lblSkies.Text = weather.SkyCondition;
                }
                else
                {
                    _lblSkies.Text = notAvailable;
                }

                value = weather.Humidity;
                if (value.HasValue)
                {
                    _lblHumidity.Text = string.Format("{0}%", value.Value);
                }
                else
                {
                    _lblHumidity.Text = notAvailable;
                }

                // Visibility follows the same pattern with a space before the unit, so 10 gives
                // "10 km" or "10 mi".
                value = metric ? weather.VisibilityKm : weather.VisibilityMiles;
                if (value.HasValue)
                {
                    _lblVisibility.Text = string.Format("{0} {1}", value.Value, metric ? "km" : "mi");
                }
                else
                {
                    _lblVisibility.Text = notAvailable;
                }

                // Pressure uses the same unit switch, so 1013 in metric gives "1013 mb".
                value = metric ? weather.PressureMillibars : weather.PressureInches;
                if (value.HasValue)
                {
                    _lblPressure.Text = string.Format("{0} {1}", value.Value, metric ? "mb" : "in");
                }
                else
                {
                    _lblPressure.Text = notAvailable;
                }

                // The WindSpeed string, not a number, fills the wind description label verbatim.
                if (!string.IsNullOrEmpty(weather.WindSpeed))
                {
                    _lblWindDescription.Text = weather.WindSpeed;
                }
                else
                {
                    _lblWindDescription.Text = notAvailable;
                }

                value = metric ? weather.WindSpeedKph : weather.WindSpeedMph;
                // Both a speed and a direction are needed, and either one missing gives "N/A".
                // Metric with WindDirection "NW" and WindSpeedKph 20 gives "NW at 20 kph".
                if (value.HasValue && !string.IsNullOrEmpty(weather.WindDirection))
                {
                    _lblWindDirectionSpeed.Text = string.Format("{0} at {1} {2}", weather.WindDirection, value.Value, metric ? "kph" : "mph");
                }
                else
                {
                    _lblWindDirectionSpeed.Text = notAvailable;
                }
            }
        }

        private void Initialize()
        {
            // Inflates into this control so the label ids below resolve within it.
            Inflate(Context, Resource.Layout.CtrlWeather, this);
            _lblTemp = FindViewById<TextView>(Resource.Id.lblTemp);
            _lblDewpoint = FindViewById<TextView>(Resource.Id.lblDewpoint);
            _lblSkies = FindViewById<TextView>(Resource.Id.lblSkies);
            _lblHumidity = FindViewById<TextView>(Resource.Id.lblHumidity);
            _lblVisibility = FindViewById<TextView>(Resource.Id.lblVisibility);
            _lblPressure = FindViewById<TextView>(Resource.Id.lblPressure);
            _lblWindDescription = FindViewById<TextView>(Resource.Id.lblWindDescription);
            _lblWindDirectionSpeed = FindViewById<TextView>(Resource.Id.lblWindDirectionSpeed);
        }
    }
}
