/*
 * Builds and shows a vehicle's route report for a date interval inside a web view page, and lets
 * the page's JavaScript ask for a different interval. On each appearance ReloadData fetches the
 * route for VehicleId. CalcReportData turns the positions into dates, totals, speed and stop
 * lists, and RetrieveLastPositionAddress adds an address for the last position. When the refueling
 * feature is enabled, RetrieveRefuelingLogAsync adds refuel entries, and SendReportData then hands
 * the result to the page script. The fields _startDate and _endDate are shared by these steps:
 * default DateTime means no interval chosen, the first loaded report fills them, and an accepted
 * dialog interval replaces them before a reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DorteTia.Mobile.Application;
using MideTec.Models;
using Alrifen.Dialogs;
using Alrifen.InfoSmartCity.Common.Model.Integration;
using Resources;
using Xamarin.Forms;
using MideTec.Services.Business;
using Xamarin.Forms.Maps;
using Position = Xamarin.Forms.Maps.Position;
using MideTecService = MideTec.Services.Business.MideTec;
using System.Diagnostics;
using Alrifen.Mobile;
using DorteTia.Mobile.Geo;
using XLabs.Forms.Controls;

namespace MideTec.Views
{
    public class ReportPage : WebViewPage
    {
        /// <summary>
        /// Read on every appearance and reload, so it must be set before the page is shown; it
        /// picks both the fleet entry used for the title and the route that is requested.
        /// </summary>
        public int VehicleId
        {
            set; get;
        }

        /// <summary>
        /// DateTime's default value marks a bound as unset. The first route request is sent with
        /// these defaults, and CalcReportData clamps stopovers only to bounds that are set.
        /// </summary>
        private DateTime _startDate = new DateTime();
        private DateTime _endDate = new DateTime();

        /// <summary>
        /// Created on the first setInterval call and reused while it stays open;
        /// CloseIntervalDialog drops it, so the next opening builds a dialog with the current
        /// dates.
        /// </summary>
        private CustomIntervalDialog _intervalDialog = null;

        public ReportPage()
        {
        }

        /// <summary>
        /// Static, so every instance of the page shares it; it is refreshed from the current UI
        /// culture on each initialization.
        /// </summary>
        private static string userLanguage;

        protected override void OnInitializeWebViewAsync(ExtendedWebView webView)
        {
            userLanguage = System.Globalization.CultureInfo.CurrentUICulture.ToString();

            BackgroundColor = Color.Transparent;

            // The translate call needs the loaded page, so the language is sent later, from
            // WebView_Navigated, and not here.
            WebView.LoadHTMLFromFile("ReportPageView.html", "Content");

            // The script's string argument is ignored by SetInterval_Clicked.
            WebView.RegisterCallback("setInterval", SetInterval_Clicked);

            WebView.Navigated += WebView_Navigated;
        }

        private void SetLanguage()
        {
            WebView.CallJsFunction("translate", userLanguage);
        }


        /// <summary>
        /// Also called with null from the no-data prompt in ReloadData. The Contains check keeps
        /// repeated clicks from stacking a second copy of the overlay.
        /// </summary>
        private void SetInterval_Clicked(string str)
        {

            if (_intervalDialog == null)
            {
                _intervalDialog = new CustomIntervalDialog(_startDate, _endDate, MideTecResources.DateFormat);
                _intervalDialog.OnButtonClicked += IntervalButtonClicked;
            }

            if (!Layout.Children.Contains(_intervalDialog))
            {
                // Posted to the main thread because a caller may be a task continuation that runs
                // off the UI thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Alrifen.Mobile.App.OverlapView(Layout, _intervalDialog, DorteTia.Mobile.App.AbsoluteLayoutPosition.Both);

                });
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            FleetList fleetList = MideTecService.GetCachedFleetList();

            // If no cached vehicle matches VehicleId, the title is left as it was.
            var v = fleetList.Fleet.FirstOrDefault(vehicle => vehicle.VehicleId == VehicleId);

            if (v != null)
                Title = MideTecResources.ReportBarTitle + " - " + v.LicensePlate;

            // Runs on every appearance, so returning to the page fetches the report again for the
            // current interval.
            ReloadData();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        private void WebView_Navigated(object sender, CookieNavigatedEventArgs args)
        {
            if (args.Url.EndsWith("ReportPageView.html"))
            {
                SetLanguage();
            }
        }

        /// <summary>
        /// Chains route, then report calculation, then address, then the optional refueling step,
        /// then SendReportData, with each continuation reading the previous task's Result. Being
        /// async void, its only results are UI effects.
        /// </summary>
        private async void ReloadData()
        {
            await RetrieveVehicleRoute(VehicleId, _startDate, _endDate).ContinueWith(
                (task) =>
                {
                    // A failed request shows the connection alert. A null route or an empty
                    // position list both lead to the no-data prompt rather than an empty report.
                    if (task.IsFaulted)
                    {
                        Device.BeginInvokeOnMainThread(() => AlertHelper.ConnectionErrorAlert(this));
                    }
                    else if (task.Result != null && task.Result.VehiclePositionsList.Count > 0)
                    {
                        CalcReportData(task.Result).ContinueWith(reportTask =>
                        {
                            // Only unset bounds take the route's extent, so an interval the user
                            // chose is kept. For example, unset bounds and a route spanning 08:00
                            // to 17:30 give _startDate 08:00 and _endDate 17:30, which a later
                            // dialog starts from.
                            if (_startDate == new DateTime())
                            {
                                _startDate = reportTask.Result.InternalStartDate;
                            }

                            if (_endDate == new DateTime())
                            {
                                _endDate = reportTask.Result.InternalEndDate;
                            }
                            RetrieveLastPositionAddress(reportTask.Result).ContinueWith(addressTask =>
                            {

                                // The refuel step runs only when the user profile has a feature
                                // whose ServiceCode is "REF"; otherwise the report is sent without
                                // refuel entries.
                                if (MideTecService.UserProfile.FeaturesEnabled.Any(p => p.ServiceCode == "REF"))
                                {
                                    RetrieveRefuelingLogAsync(addressTask.Result).ContinueWith(refuelingTask =>
                                    {
                                        SendReportData(refuelingTask.Result);
                                    });
                                }
                                else
                                {
                                    SendReportData(addressTask.Result);
                                }

                            });

                        });
                    }
                    else
                    {
                        bool answer = false;

                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            // The accept button (change interval) returns true and reopens the
                            // dialog; the other button leaves the page.
                            answer = await DisplayAlert(MideTecResources.WarningTitle, MideTecResources.NoDataInInterval, MideTecResources.ChangeInterval, MideTecResources.BackToList);

                            if (answer)
                            {
                                SetInterval_Clicked(null);
                            }
                            else
                            {
                                await Navigation.PopAsync();
                            }
                        });
                    }
                });

        }

        /// <summary>
        /// Uses its arguments, not the fields, so the dates sent are the values passed at call
        /// time.
        /// </summary>
        private async Task<VehicleRoute> RetrieveVehicleRoute(int id, DateTime startDate, DateTime endDate)
        {
            var request = new GetVehicleRouteRequest
            {
                VehicleId = id,
                StartDate = startDate,
                EndDate = endDate
            };

            VehicleRoute route = null;

            try
            {
                // IsBusy is cleared in finally, so the busy indicator ends even when the request
                // throws. The exception then faults the task, which ReloadData reports as a
                // connection error.
                IsBusy = true;
                route = await MideTecService.GetVehicleRouteAsync(request);

            }
            finally
            {
                IsBusy = false;
            }
            return route;
        }

        /// <summary>
        /// Start is the earliest stopover start or position date and end the latest stopover end or
        /// position date. For example, positions at 09:00 and 11:00 plus a 10:00–10:45 stopover
        /// give 09:00 to 11:00 and TotalHours "2:00:00" in the "g" format. A null route yields an
        /// empty report.
        /// </summary>
        private async Task<VehicleReportData> CalcReportData(VehicleRoute route)
        {
            var reportData = new VehicleReportData();

            var dateFormat = MideTecResources.DateTimeFormat;

            if (route == null)
            {
                return reportData;
            }

            foreach (var position in route.VehiclePositionsList)
            {
                var vehicleDate = position.IsStopover ? position.StopoverStartDate : position.PositionDate;
                var vehicleDateEnd = position.IsStopover ? position.StopoverEndDate : position.PositionDate;

                // A default value counts as not yet set, so the first position always replaces it.
                if (reportData.InternalStartDate == default(DateTime) || reportData.InternalStartDate > vehicleDate)
                {
                    reportData.InternalStartDate = vehicleDate;
                }
                if (reportData.InternalEndDate == default(DateTime) || reportData.InternalEndDate < vehicleDateEnd)
                {
                    reportData.InternalEndDate = vehicleDateEnd;
                }

            }

            reportData.StartDate = reportData.InternalStartDate.ToString(dateFormat);
            reportData.EndDate = reportData.InternalEndDate.ToString(dateFormat);

            var reportTotalHours = reportData.InternalEndDate.Subtract(reportData.InternalStartDate);
            reportData.TotalHours = reportTotalHours.ToString("g");

            // The last position is picked by PositionDate alone, stopover end dates are not
            // considered.
            var lastPosition = route.VehiclePositionsList.OrderByDescending(p => p.PositionDate).FirstOrDefault();

            if (lastPosition != null)
            {
                reportData.LastPosition = new MideTec.Models.VehiclePostion { DateTime = lastPosition.PositionDate.ToString(dateFormat), Latitude = lastPosition.Latitude, Longitude = lastPosition.Longitude };
            }

            //SpeedItems
            reportData.SpeedItems = new List<SpeedItem>();
            // Only moving positions feed the speed list; stopovers go to the stop list below.
            foreach (VehiclePosition position in route.VehiclePositionsList.Where(p => !p.IsStopover))
            {
                reportData.SpeedItems.Add(new SpeedItem { DateTime = position.PositionDate.ToString(dateFormat), Speed = position.Speed });
            }

            //StopItems
            reportData.StopItems = new List<StopItem>();
            TimeSpan totalStop = new TimeSpan();
            // Stopovers are clamped to the set interval, and the route's own position objects are
            // changed. The report's start and end were already taken from the unclamped dates. For
            // example, an interval of 08:00–12:00 and a stop from 07:30 to 08:30 become
            // 08:00–08:30 and add 30 minutes to totalStop, while Duration is copied unchanged from
            // StopoverDuration.
            foreach (VehiclePosition position in route.VehiclePositionsList.Where(p => p.IsStopover))
            {
                if (_startDate != new DateTime() && position.StopoverStartDate < _startDate)
                {
                    position.StopoverStartDate = _startDate;
                }
                if (_endDate != new DateTime() && position.StopoverEndDate > _endDate)
                {
                    position.StopoverEndDate = _endDate;
                }

                reportData.StopItems.Add(new StopItem { Driver = position.Driver, StartDate = position.StopoverStartDate.ToString(dateFormat), EndDate = position.StopoverEndDate.ToString(dateFormat), Duration = position.StopoverDuration, Km = position.PartialKm });
                totalStop += position.StopoverEndDate.Subtract(position.StopoverStartDate);
            }
            reportData.StopHours = totalStop.ToString("g");

            // Floors at zero. For example, 2 hours in total with 45 minutes stopped gives
            // "1:15:00".
            var workHours = reportTotalHours > totalStop ? reportTotalHours - totalStop : new TimeSpan(0);
            reportData.WorkHours = workHours.ToString("g");

            return reportData;
        }

        /// <summary>
        /// The first returned address is used. An empty result leaves Address unchanged, and only
        /// an exception sets the not-found text.
        /// </summary>
        private async Task<VehicleReportData> RetrieveLastPositionAddress(VehicleReportData reportData)
        {
            if (reportData.LastPosition != null)
            {
                try
                {
                    var results = await DorteTia.Mobile.Geo.Helpers.GetAddressesForPositionAsync(new Position(reportData.LastPosition.Latitude, reportData.LastPosition.Longitude));

                    if (results.Any())
                    {
                        reportData.LastPosition.Address = results.First();
                    }
                }
                catch
                {
                    reportData.LastPosition.Address = MideTecResources.NoAddressFoundStr;
                }
            }
            return reportData;
        }

        private async Task<VehicleReportData> RetrieveRefuelingLogAsync(VehicleReportData reportData)
        {
            // The request carries only the vehicle, not the report interval.
            var getRefuelingLogRequest = new GetRefuelingLogRequest { VehicleId = VehicleId };

            Alrifen.InfoSmartCity.Common.Model.Integration.RefuelingLog refuelingLog = null;

            // Set before the request, so a successful but empty log still reports refueling as
            // enabled with an empty list.
            reportData.RefuelingEnabled = true;
            reportData.RefuelItems = new List<RefuelItem>();
            try
            {
                refuelingLog = await MideTecService.GetRefuelingLogAsync(getRefuelingLogRequest);

                // Sample entries are added only when the log is empty and a debugger is attached.
                // A failed request, or a log without a list, gives no report, which
                // SendReportData shows as a connection error.
                if (refuelingLog.RefuelingList.Any())
                {
                    foreach (var item in refuelingLog.RefuelingList)
                    {
                        reportData.RefuelItems.Add(new RefuelItem { Id = item.RefuelingId, DateTime = item.Date.ToString(MideTecResources.DateTimeFormat), FuelLevel = item.FuelLevel, Km = item.PartialKm });
                    }
                }
                else
                if (Debugger.IsAttached)
                {
                    reportData.RefuelItems.Add(new RefuelItem { Id = 1, DateTime = DateTime.Now.ToString(MideTecResources.DateTimeFormat), FuelLevel = "30", Km = "12345" });
                    reportData.RefuelItems.Add(new RefuelItem { Id = 2, DateTime = DateTime.Now.AddHours(12).ToString(MideTecResources.DateTimeFormat), FuelLevel = "40", Km = "12555" });
                    reportData.RefuelItems.Add(new RefuelItem { Id = 3, DateTime = DateTime.Now.AddHours(24).ToString(MideTecResources.DateTimeFormat), FuelLevel = "40", Km = "12945" });
                }

            }
            catch (Exception)
            {
                reportData = null;
            }
            return reportData;
        }

        /// <summary>
        /// Posts both outcomes to the main thread, since this is called from task continuations.
        /// </summary>
        private void SendReportData(VehicleReportData reportData)
        {
            // A null report, which a failed refueling request gives, is treated as a connection
            // failure.
            if (reportData != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    WebView.CallJsFunction("setReportData", reportData);
                });

            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    AlertHelper.ConnectionErrorAlert(this);
                });
            }
        }

        /// <summary>
        /// Targets other than "SET" and "CANCEL" are ignored.
        /// </summary>
        private void IntervalButtonClicked(object sender, IntervalDialogEventArgs args)
        {
            if (args.Target == "SET")
            {
                // For example, 08:00 to 08:00 the next day is 24 hours and is accepted; 08:00 to
                // 08:30 the next day is 24.5 hours and is rejected.
                double totalHours = (args.EndDate - args.StartDate).TotalHours;

                // The interval may be at most 24 hours, inclusive. Only an accepted interval
                // replaces _startDate and _endDate; a rejected one leaves the dialog open.
                if (totalHours <= 24)
                {
                    _startDate = args.StartDate;
                    _endDate = args.EndDate;
                    CloseIntervalDialog();
                    ReloadData();
                }
                else
                {
                    AlertHelper.WrongIntervalAlert(this);
                }

            }
            else if (args.Target == "CANCEL")
            {
                CloseIntervalDialog();
            }
        }

        private void CloseIntervalDialog()
        {
            if (_intervalDialog != null)
            {
                Layout.Children.Remove(_intervalDialog);
                // Clearing the field means the next setInterval call builds a new dialog seeded
                // with the current _startDate and _endDate.
                _intervalDialog = null;
            }
        }
    }
}
