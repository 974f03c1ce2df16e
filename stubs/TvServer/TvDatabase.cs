// Stand-in for the TV server's TvDatabase entities (not the real library): plain rows in the
// Gentle.Framework stand-in, with only the members that the plug-in calls. Delete() also drops the
// rows that hang on the row, as the database's keys do.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Gentle.Framework;

namespace TvDatabase
{
  public class Server : Persistent
  {
    public int IdServer;
    public string HostName;
    public bool IsMaster;
    protected internal override int Key { get { return IdServer; } set { IdServer = value; } }
    public static IList<Server> ListAll() { return Store.ListAll<Server>(); }

    public static Server Retrieve(int id)
    {
      foreach (Server server in ListAll())
        if (server.IdServer == id)
          return server;
      throw new Exception("Server " + id + " does not exist");
    }
  }

  public class Card : Persistent
  {
    public int IdCard;
    public string Name, DevicePath, RecordingFolder, TimeShiftFolder;
    public int RecordingFormat, Priority, netProvider, CamType, DecryptLimit;
    public bool Enabled, GrabEPG, CAM, PreloadCard;
    protected internal override int Key { get { return IdCard; } set { IdCard = value; } }
    public static IList<Card> ListAll() { return Store.ListAll<Card>(); }
  }

  public class Satellite : Persistent
  {
    public int IdSatellite;
    public string SatelliteName, TransponderFileName;
    public Satellite() { }
    public Satellite(string satelliteName, string transponderFileName) { SatelliteName = satelliteName; TransponderFileName = transponderFileName; }
    protected internal override int Key { get { return IdSatellite; } set { IdSatellite = value; } }
    public static IList<Satellite> ListAll() { return Store.ListAll<Satellite>(); }
  }

  public class DiSEqCMotor : Persistent
  {
    public int IdDiSEqCMotor, IdCard, IdSatellite, Position;
    public DiSEqCMotor() { }
    public DiSEqCMotor(int idCard, int idSatellite, int position) { IdCard = idCard; IdSatellite = idSatellite; Position = position; }
    protected internal override int Key { get { return IdDiSEqCMotor; } set { IdDiSEqCMotor = value; } }
    public static IList<DiSEqCMotor> ListAll() { return Store.ListAll<DiSEqCMotor>(); }
  }

  public class CardGroup : Persistent
  {
    public int IdCardGroup;
    public string Name;
    public CardGroup() { }
    public CardGroup(int idCardGroup, string name) { IdCardGroup = idCardGroup; Name = name; }
    protected internal override int Key { get { return IdCardGroup; } set { IdCardGroup = value; } }
    public static IList<CardGroup> ListAll() { return Store.ListAll<CardGroup>(); }

    public void Delete()
    {
      foreach (CardGroupMap map in CardGroupMap.ListAll().Where(m => m.IdCardGroup == IdCardGroup))
        map.Remove();
      Remove();
    }
  }

  public class CardGroupMap : Persistent
  {
    public int IdMapping, IdCard, IdCardGroup;
    public CardGroupMap() { }
    public CardGroupMap(int idCard, int idCardGroup) { IdCard = idCard; IdCardGroup = idCardGroup; }
    protected internal override int Key { get { return IdMapping; } set { IdMapping = value; } }
    public static IList<CardGroupMap> ListAll() { return Store.ListAll<CardGroupMap>(); }
  }

  public class Channel : Persistent
  {
    public int IdChannel, SortOrder, TimesWatched;
    public string Name, DisplayName, ExternalId;
    public bool IsRadio, IsTv, GrabEpg, VisibleInGuide, FreeToAir, EpgHasGaps;
    public DateTime LastGrabTime, TotalTimeWatched;
    protected internal override int Key { get { return IdChannel; } set { IdChannel = value; } }
    public static IList<Channel> ListAll() { return Store.ListAll<Channel>(); }
    public IList<ChannelMap> ReferringChannelMap() { return ChannelMap.ListAll().Where(m => m.IdChannel == IdChannel).ToList(); }
    public IList<TuningDetail> ReferringTuningDetail() { return TuningDetail.ListAll().Where(t => t.IdChannel == IdChannel).ToList(); }

    public void Delete()
    {
      foreach (TuningDetail detail in ReferringTuningDetail())
        detail.Remove();
      foreach (ChannelMap map in ReferringChannelMap())
        map.Remove();
      foreach (GroupMap map in GroupMap.ListAll().Where(m => m.IdChannel == IdChannel))
        map.Remove();
      foreach (RadioGroupMap map in RadioGroupMap.ListAll().Where(m => m.IdChannel == IdChannel))
        map.Remove();
      Remove();
    }
  }

  public class ChannelMap : Persistent
  {
    public int IdChannelMap, IdChannel, IdCard;
    public bool EpgOnly;
    protected internal override int Key { get { return IdChannelMap; } set { IdChannelMap = value; } }
    public static IList<ChannelMap> ListAll() { return Store.ListAll<ChannelMap>(); }
  }

  /// <summary>Enum values are stored as their ints.</summary>
  public class TuningDetail : Persistent
  {
    public int IdTuning, IdChannel, ChannelType, CountryId, Frequency, NetworkId, TransportId, ServiceId, PmtPid, PcrPid,
      VideoPid, AudioPid, Modulation, Polarisation, Symbolrate, Diseqc, SwitchingFrequency, Bandwidth, MajorChannel,
      MinorChannel, VideoSource, TuningSource, Band, SatIndex, InnerFecRate, Pilot, RollOff, Bitrate;
    public string Name, Provider, Url;
    public bool IsRadio, IsTv, FreeToAir;
    protected internal override int Key { get { return IdTuning; } set { IdTuning = value; } }
    public static IList<TuningDetail> ListAll() { return Store.ListAll<TuningDetail>(); }
  }

  public class ChannelGroup : Persistent
  {
    public int IdGroup, SortOrder;
    public string GroupName;
    public ChannelGroup() { }
    public ChannelGroup(string groupName, int sortOrder) { GroupName = groupName; SortOrder = sortOrder; }
    protected internal override int Key { get { return IdGroup; } set { IdGroup = value; } }
    public static IList<ChannelGroup> ListAll() { return Store.ListAll<ChannelGroup>(); }
    public IList<GroupMap> ReferringGroupMap() { return GroupMap.ListAll().Where(m => m.IdGroup == IdGroup).ToList(); }

    public void Delete()
    {
      foreach (GroupMap map in ReferringGroupMap())
        map.Remove();
      Remove();
    }
  }

  public class GroupMap : Persistent
  {
    public int IdMap, IdGroup, IdChannel, SortOrder;
    public GroupMap() { }
    public GroupMap(int idGroup, int idChannel, int sortOrder) { IdGroup = idGroup; IdChannel = idChannel; SortOrder = sortOrder; }
    protected internal override int Key { get { return IdMap; } set { IdMap = value; } }
    public static IList<GroupMap> ListAll() { return Store.ListAll<GroupMap>(); }
  }

  public class RadioChannelGroup : Persistent
  {
    public int IdGroup, SortOrder;
    public string GroupName;
    public RadioChannelGroup() { }
    public RadioChannelGroup(string groupName, int sortOrder) { GroupName = groupName; SortOrder = sortOrder; }
    protected internal override int Key { get { return IdGroup; } set { IdGroup = value; } }
    public static IList<RadioChannelGroup> ListAll() { return Store.ListAll<RadioChannelGroup>(); }
    public IList<RadioGroupMap> ReferringRadioGroupMap() { return RadioGroupMap.ListAll().Where(m => m.IdGroup == IdGroup).ToList(); }

    public void Delete()
    {
      foreach (RadioGroupMap map in ReferringRadioGroupMap())
        map.Remove();
      Remove();
    }
  }

  public class RadioGroupMap : Persistent
  {
    public int IdMap, IdGroup, IdChannel, SortOrder;
    public RadioGroupMap() { }
    public RadioGroupMap(int idGroup, int idChannel, int sortOrder) { IdGroup = idGroup; IdChannel = idChannel; SortOrder = sortOrder; }
    protected internal override int Key { get { return IdMap; } set { IdMap = value; } }
    public static IList<RadioGroupMap> ListAll() { return Store.ListAll<RadioGroupMap>(); }
  }

  public class Program : Persistent
  {
    public enum ProgramState { None = 0 }

    public int IdProgram, IdChannel, StarRating, ParentalRating;
    public DateTime StartTime, EndTime, OriginalAirDate;
    public string Title, Description, Genre, SeriesNum, EpisodeNum, EpisodeName, EpisodePart, Classification;
    public ProgramState State;
    public Program() { }

    public Program(int idChannel, DateTime startTime, DateTime endTime, string title, string description, string genre,
      ProgramState state, DateTime originalAirDate, string seriesNum, string episodeNum, string episodeName,
      string episodePart, int starRating, string classification, int parentalRating)
    {
      IdChannel = idChannel; StartTime = startTime; EndTime = endTime; Title = title; Description = description; Genre = genre;
      State = state; OriginalAirDate = originalAirDate; SeriesNum = seriesNum; EpisodeNum = episodeNum; EpisodeName = episodeName;
      EpisodePart = episodePart; StarRating = starRating; Classification = classification; ParentalRating = parentalRating;
    }

    protected internal override int Key { get { return IdProgram; } set { IdProgram = value; } }
    public static IList<Program> ListAll() { return Store.ListAll<Program>(); }
    public void Delete() { Remove(); }
  }

  public class Schedule : Persistent
  {
    public int IdSchedule, IdChannel, ScheduleType, PreRecordInterval, PostRecordInterval, Priority, Quality, KeepMethod,
      MaxAirings, RecommendedCard;
    public string ProgramName, Directory;
    public DateTime StartTime, EndTime, KeepDate, Canceled;
    public bool Series;
    // these enums may hold values that no member names, so they are stored as ints
    public int BitRateModeValue, QualityTypeValue;
    [XmlIgnore] public TvLibrary.Interfaces.VIDEOENCODER_BITRATE_MODE BitRateMode { get { return (TvLibrary.Interfaces.VIDEOENCODER_BITRATE_MODE)BitRateModeValue; } set { BitRateModeValue = (int)value; } }
    [XmlIgnore] public TvLibrary.Interfaces.QualityType QualityType { get { return (TvLibrary.Interfaces.QualityType)QualityTypeValue; } set { QualityTypeValue = (int)value; } }
    protected internal override int Key { get { return IdSchedule; } set { IdSchedule = value; } }
    public static IList<Schedule> ListAll() { return Store.ListAll<Schedule>(); }
    public void Delete() { Remove(); }
  }

  public class Recording : Persistent
  {
    public int IdRecording, IdChannel, IdSchedule, KeepUntil, TimesWatched, IdServer, StopTime;
    public bool IsManual;
    public DateTime StartTime, EndTime, KeepUntilDate;
    public string Title, Description, Genre, FileName, EpisodeName, SeriesNum, EpisodeNum, EpisodePart;
    public Recording() { }

    public Recording(int idChannel, int idSchedule, bool isManual, DateTime startTime, DateTime endTime, string title,
      string description, string genre, string fileName, int keepUntil, DateTime keepUntilDate, int timesWatched,
      int idServer, string episodeName, string seriesNum, string episodeNum, string episodePart)
    {
      IdChannel = idChannel; IdSchedule = idSchedule; IsManual = isManual; StartTime = startTime; EndTime = endTime; Title = title;
      Description = description; Genre = genre; FileName = fileName; KeepUntil = keepUntil; KeepUntilDate = keepUntilDate;
      TimesWatched = timesWatched; IdServer = idServer; EpisodeName = episodeName; SeriesNum = seriesNum; EpisodeNum = episodeNum;
      EpisodePart = episodePart;
    }

    protected internal override int Key { get { return IdRecording; } set { IdRecording = value; } }
    public static IList<Recording> ListAll() { return Store.ListAll<Recording>(); }
    public void Delete() { Remove(); }
  }

  public class TvMovieMapping : Persistent
  {
    public int IdMapping, IdChannel;
    public string StationName, TimeSharingStart, TimeSharingEnd;
    public TvMovieMapping() { }

    public TvMovieMapping(int idChannel, string stationName, string timeSharingStart, string timeSharingEnd)
    {
      IdChannel = idChannel; StationName = stationName; TimeSharingStart = timeSharingStart; TimeSharingEnd = timeSharingEnd;
    }

    protected internal override int Key { get { return IdMapping; } set { IdMapping = value; } }
    public static IList<TvMovieMapping> ListAll() { return Store.ListAll<TvMovieMapping>(); }
  }

  public class Setting : Persistent
  {
    public int IdSetting;
    public string Tag, Value;
    protected internal override int Key { get { return IdSetting; } set { IdSetting = value; } }
    public static IList<Setting> ListAll() { return Store.ListAll<Setting>(); }
  }
}
