/*
 * Turns a DeviceSettings record into a display item for a device list. CreateFromDeviceSettings
 * picks an image file name from the pair of icon type and status, then copies the identifying and
 * state fields into a new instance. The status string is kept in State, and IsStateMoving and
 * IsStateStopped read it back. Those flags therefore match the chosen image, except for icon type
 * "19", whose image ignores status.
 */
using System;
using Newtonsoft.Json;

using Alrifen.InfoSmartCity.Common.Model.Integration;

namespace MideTec.Models
{
    public class SetDeviceItem
    {
        public int ID { get; set; }
        public string IconText { get; set; }
        public string ImageSource { get; set; }

        public string LicensePlate { get; set; }

        /// <summary>
        /// Raw status code from the device settings; the comparisons below are exact and
        /// case-sensitive, so "v" counts as neither moving nor stopped.
        /// </summary>
        public string State { get; set; }
        public bool SettingStatus { get; set; }
        public bool Enabled { get; set; }

        public bool IsStateMoving => this.State == "V";
        public bool IsStateStopped => this.State == "R";

        public SetDeviceItem()
        {
        }

        /// <summary>
        /// Throws NullReferenceException when deviceSettings is null, because IconType is read
        /// first; conversion failures on VehicleId or DeviceStatus also propagate, so one malformed
        /// record fails the whole call.
        /// </summary>
        public static SetDeviceItem CreateFromDeviceSettings(DeviceSettings deviceSettings)
        {
            string image = "";
            // The outer switch picks the icon family by type code and the inner switch picks the
            // variant by status: "R" and "V" each have their own image, and anything else, null
            // included, gets the no_gps image. Example: type "2" with status "V" yields
            // ic_auto_attiva.png.
            switch (deviceSettings.IconType)
            {
                case "1":
                    switch (deviceSettings.Status)
                    {
                        case "R":
                            image = "ic_mezzo_fermo.png";
                            break;
                        case "V":
                            image = "ic_mezzo_attivo.png";
                            break;
                        default:
                            image = "ic_mezzo_no_gps.png";
                            break;
                    }
                    break;

                case "2":
                    switch (deviceSettings.Status)
                    {
                        case "R":
                            image = "ic_auto_ferma.png";
                            break;
                        case "V":
                            image = "ic_auto_attiva.png";
                            break;
                        default:
                            image = "ic_auto_no_gps.png";
                            break;
                    }
                    break;
                case "4":   
                    switch (deviceSettings.Status)
                    {
                        case "R":
                            image = "ic_moto_ferma.png";
                            break;
                        case "V":
                            image = "ic_moto_attiva.png";
                            break;
                        default:
                            image = "ic_moto_no_gps.png";
                            break;
                    }
                    break;

                case "8":
                    switch (deviceSettings.Status)
                    {
                        case "R":
                            image = "ic_bus_fermo.png";
                            break;
                        case "V":
                            image = "ic_bus_attivo.png";
                            break;
                        default:
                            image = "ic_bus_no_gps.png";
                            break;
                    }
                    break;
                case "19":
                    image = "ic_privacy_list.png";
                    break;


                // Null or unlisted type codes fall back to the same images as type "1"; for
                // example, type "7" with status "R" yields ic_mezzo_fermo.png.
                default:
                    switch (deviceSettings.Status)
                    {
                        case "R":
                            image = "ic_mezzo_fermo.png";
                            break;
                        case "V":
                            image = "ic_mezzo_attivo.png";
                            break;
                        default:
                            image = "ic_mezzo_no_gps.png";
                            break;
                    }
                    break;
            }

            // ID and SettingStatus go through Convert, so their source values must be convertible
            // to int and bool; the other fields are copied unchanged, including a null Status.
            return new SetDeviceItem()
            {
                ID = Convert.ToInt32(deviceSettings.VehicleId),
                IconText = deviceSettings.IconText,
                ImageSource = image,
                LicensePlate = deviceSettings.LicensePlate,
                State = deviceSettings.Status,
                SettingStatus = Convert.ToBoolean(deviceSettings.DeviceStatus),
                Enabled = deviceSettings.Enabled
            };
        }


    }
}
