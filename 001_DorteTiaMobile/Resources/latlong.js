// Latitude/longitude points for scripts, with the great-circle distance between two of them.
function LatLon(lat, lon) {
    this.lat = Number(lat);
    this.lon = Number(lon);
}

// Haversine distance to point, in the units of radius (metres when omitted).
LatLon.prototype.distanceTo = function (point, radius) {
    radius = (radius === undefined) ? 6371e3 : Number(radius);
    var toRad = Math.PI / 180;
    var φ1 = this.lat * toRad, φ2 = point.lat * toRad;
    var Δφ = (point.lat - this.lat) * toRad, Δλ = (point.lon - this.lon) * toRad;
    var a = Math.sin(Δφ / 2) * Math.sin(Δφ / 2) + Math.cos(φ1) * Math.cos(φ2) * Math.sin(Δλ / 2) * Math.sin(Δλ / 2);
    return radius * 2 * Math.atan2(Math.sqrt(a), Math.sqrt(1 - a));
};
