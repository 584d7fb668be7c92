/*
 * Builds list rows for vehicles: CreateFromVehicle maps a Vehicle's icon type and status to an
 * image file name and copies its descriptive fields into a new VehicleItem. The image table is the
 * same one used by SetDeviceItem.CreateFromDeviceSettings. A change to one mapping has to be
 * repeated in the other to keep both lists consistent. IsStateMoving and IsStateStopped derive
 * from State, which holds the raw status code.
 */
using Alrifen.InfoSmartCity.Common.Model.Integration;

namespace MideTec.Views
{
    public class VehicleItem
    {
        public int ID { get; set; }

        public string IconText { get; set; }
        public string ImageSource { get; set; }

        public string LicensePlate { get; set; }
        public string Driver { get; set; }

        public string State { get; set; }
        public string Model { get; set; }
        /// <summary>
        /// Private setter: TotalKm can only be assigned inside this class, which here happens in
        /// the CreateFromVehicle initializer.
        /// </summary>
        public string TotalKm { get; private set; }

        public bool IsStateMoving => this.State == "V";
        public bool IsStateStopped => this.State == "R";

        public VehicleItem()
        {
        }

        /// <summary>
        /// Throws NullReferenceException for a null vehicle, since IconType is read before anything
        /// else.
        /// </summary>
        public static VehicleItem CreateFromVehicle(Vehicle vehicle)
        {
            string image = "";
            // Status "R" and "V" pick their own variant in each family, and any other status, null
            // included, picks the no_gps image; example: type "8" with status "R" gives
            // ic_bus_fermo.png.
            switch (vehicle.IconType)
            {
                case "1":
                    switch (vehicle.Status)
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
                    switch (vehicle.Status)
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
                    switch (vehicle.Status)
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
                    switch (vehicle.Status)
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
                // This type ignores status entirely, so the image cannot show motion even when
                // IsStateMoving is true.
                case "19":
                    image = "ic_privacy_list.png";
                    break;


                // Null or unlisted type codes reuse the type "1" images.
                default:
                    switch (vehicle.Status)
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

            // VehicleId is assigned directly with no conversion, unlike the device settings
            // mapping; Status is kept raw so the state flags can read it.
            return new VehicleItem()
            {
                ID = vehicle.VehicleId,
                IconText = vehicle.IconText,
                ImageSource = image,
                LicensePlate = vehicle.LicensePlate,
                Model = vehicle.Model,
                Driver = vehicle.Driver,
                State = vehicle.Status,
                TotalKm= vehicle.TotalKm

            };
        }


    }
}
