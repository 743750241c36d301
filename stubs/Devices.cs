// Stand-in for the host application's instrument and GNSS receiver drivers; not part of the project.
using System;
using System.Collections.Generic;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Position;
using Brimeto.SCS900.Framework.WorkflowArgs;

namespace Brimeto.SCS900.Framework.Position
{
    /// <summary>The raw data behind a measured position.</summary>
    public interface IDeviceData
    {
    }
}

namespace Brimeto.SCS900.Driver.Instrument
{
    public enum MEASUREMODE { STANDARD, ANGULAR, TCOS_ANGULAR, TCOS_ROBOTIC }

    /// <summary>A shot: angles in degrees (horizontal from north, vertical from the zenith), distances in metres.</summary>
    public class TSShotData
    {
        public double HorizontalAngle, VerticalAngle, SlopeDistance, HorizontalDistance, VerticalDistance;
    }

    public class TsRepShotData : TSShotData
    {
    }

    public class TsDeviceData : IDeviceData
    {
        public readonly TSShotData Shot;
        public readonly List<TsRepShotData> Shots;
        public TsDeviceData(TSShotData shot, List<TsRepShotData> shots = null) { Shot = shot; Shots = shots; }
    }

    /// <summary>The instrument: connection, station and shot from settings (Instrument.*).</summary>
    public class InstrumentsInterface
    {
        public static InstrumentsInterface TheInstruments { get; } = new InstrumentsInterface();
        public bool ConnectedToInstrument => HostSettings.GetBool("Instrument.Connected");
        public bool IsBrimetoSSeriesInstrument() => HostSettings.GetBool("Instrument.SSeries");
        public bool IsConnectionLost() => HostSettings.GetBool("Instrument.LinkLost");

        /// <summary>The shot the instrument measures now (Instrument.Shot = horizontal angle, vertical angle, slope distance).</summary>
        public TsRepShotData Measure()
        {
            string[] p = HostSettings.Get("Instrument.Shot").Split(',');
            return new TsRepShotData { HorizontalAngle = HostSettings.ParseLength(p[0]), VerticalAngle = HostSettings.ParseLength(p[1]), SlopeDistance = HostSettings.ParseLength(p[2]) };
        }

        public void ComputeHdVd(ref TSShotData shot)
        {
            double va = shot.VerticalAngle * Math.PI / 180;
            shot.HorizontalDistance = shot.SlopeDistance * Math.Sin(va);
            shot.VerticalDistance = shot.SlopeDistance * Math.Cos(va);
        }

        /// <summary>The shot's point from the station (Instrument.Station = x,y,z of the instrument's axis); false without a distance.</summary>
        public bool ShotToStationLocation(TSShotData shot, out NLLocation location)
        {
            NLLocation station = HostSettings.GetLocation("Instrument.Station");
            location = null;
            if (station == null || shot == null || !(shot.SlopeDistance > 0))
                return false;
            ComputeHdVd(ref shot);
            double ha = shot.HorizontalAngle * Math.PI / 180;
            location = new NLLocation(station.x + shot.HorizontalDistance * Math.Sin(ha), station.y + shot.HorizontalDistance * Math.Cos(ha), station.z + shot.VerticalDistance);
            return true;
        }
    }
}

namespace Brimeto.SCS900.Driver.GPS
{
    public static class GpsArgConsts
    {
        public const string LOG_FIRST_RECORD_FIX = "LOG_FIRST_RECORD_FIX";
    }

    public class GnssDeviceData : IDeviceData
    {
        public readonly NLLocation Position;
        public GnssDeviceData(NLLocation position) { Position = position; }
    }

    /// <summary>The GNSS receiver: connection and positions from settings (Gnss.Connected, Gnss.Position, Gnss.StaticPosition).</summary>
    public class GPSInterface
    {
        public static GPSInterface TheReceivers { get; } = new GPSInterface();
        public bool IsReceiverConnected() => HostSettings.GetBool("Gnss.Connected");

        public void GetLastMapLocation(ref NLLocation location) { location = HostSettings.GetLocation("Gnss.Position") ?? location; }
        public void GetLastRawPosition(out IDeviceData device) { device = new GnssDeviceData(HostSettings.GetLocation("Gnss.Position")); }
        public void GetLastStaticMapLocation(ref NLLocation location) { location = HostSettings.GetLocation("Gnss.StaticPosition") ?? location; }
        public void GetLastStaticRawPosition(out IDeviceData device) { device = new GnssDeviceData(HostSettings.GetLocation("Gnss.StaticPosition")); }
    }
}
