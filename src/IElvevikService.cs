/*
 * Declares the asynchronous data operations the app uses: countries, airports, airlines, flights,
 * aircraft, images and ratings. Each method is paired with an event whose response type carries
 * that operation's result. As SplashActivity shows, a caller attaches to the event before calling
 * the method and may detach inside the handler, so one service instance serves a single request.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Java.IO;
using Java.Lang;
using Newtonsoft.Json;
using Android.Util;
using Android.Runtime;

namespace Elvevik
{
  /// <summary>
  /// Asynchronous service contract. Each call returns at once and reports through the matching
  /// Completed event with a ElvevikServiceResponse carrying Success, Error and Result.
  /// </summary>
  interface IElvevikService
  {
    /// <summary>
    /// Raised when Pause finishes; SplashActivity uses it as a timer before revealing its buttons.
    /// </summary>
    event EventHandler<ElvevikServiceResponse<int>> OnPauseCompleted;
    event EventHandler<ElvevikServiceResponse<Database>> OpenDatabaseCompleted;
    event EventHandler<ElvevikServiceResponse<List<Country>>> GetCountriesCompleted;
    event EventHandler<ElvevikServiceResponse<List<Airport>>> GetAirportsCompleted;
    event EventHandler<ElvevikServiceResponse<AirportInfo>> GetAirportInfoCompleted;
    event EventHandler<ElvevikServiceResponse<AirportRating>> GetAirportRatingCompleted;
    event EventHandler<ElvevikServiceResponse<byte[]>> GetAirportImageCompleted;
    event EventHandler<ElvevikServiceResponse<byte[]>> GetAirlineLogoCompleted;
    event EventHandler<ElvevikServiceResponse<FlightInfo>> GetFlightUpdatedInfoCompleted;
    event EventHandler<ElvevikServiceResponse<List<FlightInfo>>> GetFlightUpdatedInfosCompleted;
    event EventHandler<ElvevikServiceResponse<List<Airport>>> FindAirportsCompleted;
    event EventHandler<ElvevikServiceResponse<List<Airline>>> FindAirlinesCompleted;
    event EventHandler<ElvevikServiceResponse<List<AirportFlight>>> FindFlightsByNumberCompleted;
    event EventHandler<ElvevikServiceResponse<List<AirportFlight>>> FindFlightsByLocationAndDateCompleted;
    event EventHandler<ElvevikServiceResponse<AircraftInfo>> GetAircraftInfoCompleted;
    event EventHandler<ElvevikServiceResponse<byte[]>> GetAircraftImageCompleted;

    /// <summary>
    /// Waits mSecToPause milliseconds, then raises OnPauseCompleted; SplashActivity passes 1500
    /// with userData 0.
    /// </summary>
    void Pause(int mSecToPause, int userData);
    void OpenDatabase(string filename);
    void GetCountries();
    void GetAirports(string country);
    void GetAirportInfo(Airport airport, int page);
    void GetAirportRating(string code);
    void GetAirportImage(string code);
    void GetAirlineLogo(string logoUrl);
    void GetFlightUpdatedInfo(FlightInfo flight);
    /// <summary>
    /// Batch form of GetFlightUpdatedInfo, reported once through GetFlightUpdatedInfosCompleted
    /// with a list.
    /// </summary>
    void GetFlightUpdatedInfos(IEnumerable<FlightInfo> flights);
    void FindAirports(string searchString);
    void FindAirlines(string searchString);
    void FindFlightsByNumber(string airlineCode, int flightNumber);
    /// <summary>
    /// airlineCode is optional and defaults to null; the start and end dates bound the search.
    /// </summary>
    void FindFlightsByLocationAndDate(Airport originAirport, Airport destAirport, DateTime startDate, DateTime endDate, string airlineCode = null);
    void GetAircraftInfo(string tailNumber);
    void GetAircraftImage(string airlineCode, string aircraftType);
  }
}
