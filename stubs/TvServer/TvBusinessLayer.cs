// Stand-in for the TV server's TvBusinessLayer (not the real library): the calls that the plug-in
// makes, over the Gentle.Framework stand-in.
using System;
using TvLibrary.Channels;
using TvLibrary.Interfaces;

namespace TvDatabase
{
  public class TvBusinessLayer
  {
    public Channel AddNewChannel(string name)
    {
      Channel channel = new Channel { Name = name, DisplayName = name, IsTv = true, GrabEpg = true, VisibleInGuide = true, FreeToAir = true };
      channel.Persist();
      return channel;
    }

    public ChannelMap MapChannelToCard(Card card, Channel channel, bool epgOnly)
    {
      ChannelMap map = new ChannelMap { IdCard = card.IdCard, IdChannel = channel.IdChannel, EpgOnly = epgOnly };
      map.Persist();
      return map;
    }

    /// <summary>Stores the tuning object as a TuningDetail of the channel; enums are stored as their ints.</summary>
    public TuningDetail AddTuningDetails(Channel channel, IChannel tuning)
    {
      TuningDetail detail = new TuningDetail { IdChannel = channel.IdChannel, Name = tuning.Name, IsRadio = tuning.IsRadio, IsTv = tuning.IsTv };
      AnalogChannel analog = tuning as AnalogChannel;
      if (analog != null)
      {
        detail.ChannelType = 0;
        detail.Frequency = analog.Frequency;
        detail.CountryId = analog.Country.Id;
        detail.TuningSource = (int)analog.TunerSource;
        detail.VideoSource = (int)analog.VideoSource;
      }
      DVBBaseChannel dvb = tuning as DVBBaseChannel;
      if (dvb != null)
      {
        detail.Frequency = dvb.Frequency;
        detail.FreeToAir = dvb.FreeToAir;
        detail.NetworkId = dvb.NetworkId;
        detail.TransportId = dvb.TransportId;
        detail.ServiceId = dvb.ServiceId;
        detail.PmtPid = dvb.PmtPid;
        detail.PcrPid = dvb.PcrPid;
        detail.AudioPid = dvb.AudioPid;
        detail.VideoPid = dvb.VideoPid;
        detail.Provider = dvb.Provider;
      }
      if (tuning is ATSCChannel)
      {
        ATSCChannel atsc = (ATSCChannel)tuning;
        detail.ChannelType = 1;
        detail.MajorChannel = atsc.MajorChannel;
        detail.MinorChannel = atsc.MinorChannel;
        detail.Modulation = (int)atsc.ModulationType;
      }
      if (tuning is DVBCChannel)
      {
        DVBCChannel dvbc = (DVBCChannel)tuning;
        detail.ChannelType = 2;
        detail.Modulation = (int)dvbc.ModulationType;
        detail.Symbolrate = dvbc.SymbolRate;
      }
      if (tuning is DVBSChannel)
      {
        DVBSChannel dvbs = (DVBSChannel)tuning;
        detail.ChannelType = 3;
        detail.Diseqc = (int)dvbs.DisEqc;
        detail.Polarisation = (int)dvbs.Polarisation;
        detail.SwitchingFrequency = dvbs.SwitchingFrequency;
        detail.Symbolrate = dvbs.SymbolRate;
        detail.SatIndex = dvbs.SatelliteIndex;
        detail.Modulation = (int)dvbs.ModulationType;
        detail.InnerFecRate = (int)dvbs.InnerFecRate;
        detail.Band = (int)dvbs.BandType;
        detail.Pilot = (int)dvbs.Pilot;
        detail.RollOff = (int)dvbs.Rolloff;
      }
      if (tuning is DVBTChannel)
      {
        detail.ChannelType = 4;
        detail.Bandwidth = ((DVBTChannel)tuning).BandWidth;
      }
      if (tuning is DVBIPChannel)
      {
        detail.ChannelType = 7;
        detail.Url = ((DVBIPChannel)tuning).Url;
      }
      detail.Persist();
      return detail;
    }

    public TuningDetail AddWebStreamTuningDetails(Channel channel, string url, int bitrate)
    {
      TuningDetail detail = new TuningDetail { IdChannel = channel.IdChannel, ChannelType = 5, Name = channel.Name, Url = url, Bitrate = bitrate, IsRadio = channel.IsRadio, IsTv = channel.IsTv, FreeToAir = true };
      detail.Persist();
      return detail;
    }

    /// <summary>Returns a new schedule without storing it.</summary>
    public Schedule AddSchedule(int idChannel, string programName, DateTime startTime, DateTime endTime, int scheduleType)
    {
      return new Schedule { IdChannel = idChannel, ProgramName = programName, StartTime = startTime, EndTime = endTime, ScheduleType = scheduleType };
    }

    public ChannelGroup GetGroupByName(string groupName, int sortOrder)
    {
      foreach (ChannelGroup group in ChannelGroup.ListAll())
        if (group.GroupName == groupName)
          return group;
      return null;
    }

    public RadioChannelGroup GetRadioChannelGroupByName(string groupName)
    {
      foreach (RadioChannelGroup group in RadioChannelGroup.ListAll())
        if (group.GroupName == groupName)
          return group;
      return null;
    }

    /// <summary>The stored setting, or a new one stored with the default value.</summary>
    public Setting GetSetting(string tag, string defaultValue)
    {
      foreach (Setting setting in Setting.ListAll())
        if (setting.Tag == tag)
          return setting;
      Setting newsetting = new Setting { Tag = tag, Value = defaultValue };
      newsetting.Persist();
      return newsetting;
    }
  }
}
