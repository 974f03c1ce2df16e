// Stand-in for Gentle.Framework, the TV server's persistence layer (not the real library):
// the rows live in memory, one list per entity type, loaded from and written back to one XML file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using TvDatabase;

namespace Gentle.Framework
{
  public abstract class Persistent
  {
    /// <summary>The entity's id column.</summary>
    protected internal abstract int Key { get; set; }

    /// <summary>Stores a row that is not stored yet under the next id of its type; a stored row is the object itself.</summary>
    public void Persist()
    {
      List<Persistent> table = Store.Table(GetType());
      if (table.Contains(this))
        return;
      Key = Store.NextId(GetType());
      table.Add(this);
    }

    /// <summary>Drops the row; a row that is no longer stored is ignored.</summary>
    public void Remove()
    {
      Store.Table(GetType()).Remove(this);
    }
  }

  /// <summary>The in-memory database.</summary>
  public static class Store
  {
    static readonly Dictionary<Type, List<Persistent>> tables = new Dictionary<Type, List<Persistent>>();
    static readonly Dictionary<Type, int> lastIds = new Dictionary<Type, int>();

    internal static List<Persistent> Table(Type type)
    {
      if (!tables.ContainsKey(type))
        tables[type] = new List<Persistent>();
      return tables[type];
    }

    /// <summary>The last id given out for a type, 0 before the first.</summary>
    static int LastIdOf(Type type)
    {
      int last;
      lastIds.TryGetValue(type, out last);
      return last;
    }

    internal static int NextId(Type type)
    {
      return lastIds[type] = LastIdOf(type) + 1;
    }

    /// <summary>All rows of a type, in id order.</summary>
    public static IList<T> ListAll<T>() where T : Persistent
    {
      return Table(typeof(T)).Cast<T>().ToList();
    }

    public static void Clear()
    {
      tables.Clear();
      lastIds.Clear();
    }

    public static void Load(string file)
    {
      Clear();
      StoreFile data;
      using (FileStream stream = File.OpenRead(file))
        data = (StoreFile)new XmlSerializer(typeof(StoreFile)).Deserialize(stream);
      foreach (Persistent row in data.Rows)
      {
        Table(row.GetType()).Add(row);
        lastIds[row.GetType()] = Math.Max(row.Key, LastIdOf(row.GetType()));
      }
      foreach (LastId last in data.LastIds)
      {
        Type type = typeof(Channel).Assembly.GetType(typeof(Channel).Namespace + "." + last.Table);
        lastIds[type] = Math.Max(last.Value, LastIdOf(type));
      }
    }

    public static void Save(string file)
    {
      StoreFile data = new StoreFile();
      foreach (List<Persistent> table in tables.Values)
        data.Rows.AddRange(table);
      foreach (KeyValuePair<Type, int> last in lastIds)
        data.LastIds.Add(new LastId { Table = last.Key.Name, Value = last.Value });
      using (FileStream stream = File.Create(file))
        new XmlSerializer(typeof(StoreFile)).Serialize(stream, data);
    }
  }

  /// <summary>The database file: every row, and the last id given out per type, so that ids are never reused.</summary>
  [XmlRoot("TvDatabase")]
  public class StoreFile
  {
    [XmlElement(typeof(Server)), XmlElement(typeof(Card)), XmlElement(typeof(Satellite)), XmlElement(typeof(DiSEqCMotor)),
     XmlElement(typeof(CardGroup)), XmlElement(typeof(CardGroupMap)), XmlElement(typeof(Channel)), XmlElement(typeof(ChannelMap)),
     XmlElement(typeof(TuningDetail)), XmlElement(typeof(ChannelGroup)), XmlElement(typeof(GroupMap)),
     XmlElement(typeof(RadioChannelGroup)), XmlElement(typeof(RadioGroupMap)), XmlElement(typeof(Program)),
     XmlElement(typeof(Schedule)), XmlElement(typeof(Recording)), XmlElement(typeof(TvMovieMapping)), XmlElement(typeof(Setting))]
    public List<Persistent> Rows = new List<Persistent>();

    [XmlElement("LastId")]
    public List<LastId> LastIds = new List<LastId>();
  }

  public class LastId
  {
    [XmlAttribute] public string Table;
    [XmlAttribute] public int Value;
  }
}
