// Stand-in for the TV server's TvLibrary and DirectShowLib (not the real libraries): the tuning
// classes, country list, log and enums that the plug-in uses, with only the members it sets or reads.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TvLibrary.Interfaces;

namespace DirectShowLib.BDA
{
  /// <summary>
  /// These enums have no members here, unlike DirectShowLib, which names its values. Casts to and
  /// from int still work, as AddTuningDetails and Schedule use them.
  /// </summary>
  public enum ModulationType { }
  public enum Polarisation { }
  public enum Pilot { }
  public enum RollOff { }
  public enum BinaryConvolutionCodeRate { }
}

namespace TvLibrary.Interfaces
{
  /// <summary>What AddTuningDetails takes: any tuning class.</summary>
  public interface IChannel
  {
    string Name { get; set; }
    bool IsRadio { get; set; }
    bool IsTv { get; set; }
  }

  public enum TunerInputType { }
  public enum VIDEOENCODER_BITRATE_MODE { }
  public enum QualityType { }
}

namespace TvLibrary
{
  public class Country
  {
    public int Id;
    public string Name;
  }

  /// <summary>The system's regions, by English name; Countries[i] has Id i.</summary>
  public class CountryCollection
  {
    public readonly Country[] Countries;

    public CountryCollection()
    {
      List<RegionInfo> regions = new List<RegionInfo>();
      foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
      {
        try { regions.Add(new RegionInfo(culture.Name)); }
        catch (ArgumentException) { }
      }
      string[] names = regions.Select(r => r.EnglishName).Distinct().OrderBy(n => n, StringComparer.Ordinal).ToArray();
      Countries = names.Select((name, i) => new Country { Id = i, Name = name }).ToArray();
    }
  }
}

namespace TvLibrary.Log
{
  public static class Log
  {
    /// <summary>
    /// Writes to the console in this stub, whereas the TV server's log writes to its log files.
    /// </summary>
    public static void Info(string format, params object[] args) { Console.WriteLine(format, args); }
    public static void Debug(string text) { Console.WriteLine(text); }
  }
}

namespace TvLibrary.Channels
{
  public enum BandType { }
  public enum DisEqcType { }

  public class AnalogChannel : IChannel
  {
    public enum VideoInputType { }
    public enum AudioInputType { }

    public string Name { get; set; }
    public bool IsRadio { get; set; }
    public bool IsTv { get; set; }
    public int ChannelNumber, Frequency;
    public Country Country;
    public TunerInputType TunerSource;
    public VideoInputType VideoSource;
    public AudioInputType AudioSource;
    public bool IsVCRSignal;
  }

  /// <summary>What the digital tuning classes share.</summary>
  public class DVBBaseChannel : IChannel
  {
    public string Name { get; set; }
    public bool IsRadio { get; set; }
    public bool IsTv { get; set; }
    public bool FreeToAir;
    public int Frequency, NetworkId, TransportId, ServiceId, PmtPid, PcrPid, AudioPid, VideoPid, LogicalChannelNumber;
    public string Provider;
  }

  public class ATSCChannel : DVBBaseChannel
  {
    public int MajorChannel, MinorChannel, PhysicalChannel;
    public DirectShowLib.BDA.ModulationType ModulationType;
  }

  public class DVBCChannel : DVBBaseChannel
  {
    public int SymbolRate;
    public DirectShowLib.BDA.ModulationType ModulationType;
  }

  public class DVBSChannel : DVBBaseChannel
  {
    public int SwitchingFrequency, SymbolRate, SatelliteIndex;
    public DisEqcType DisEqc;
    public DirectShowLib.BDA.Polarisation Polarisation;
    public DirectShowLib.BDA.ModulationType ModulationType;
    public DirectShowLib.BDA.BinaryConvolutionCodeRate InnerFecRate;
    public BandType BandType;
    public DirectShowLib.BDA.Pilot Pilot;
    public DirectShowLib.BDA.RollOff Rolloff;
  }

  public class DVBTChannel : DVBBaseChannel
  {
    public int BandWidth;
  }

  public class DVBIPChannel : DVBBaseChannel
  {
    public string Url;
  }
}
