/*
 * Stores a value of T in a SQLite row as JSON and converts lazily in both directions. Whichever of
 * Data and Serialized was set last is the source; the other is derived on first read and kept.
 * Type names are written where the runtime type differs from the declared one, so subclass values
 * round-trip. Only Serialized is a column.
 */
using Newtonsoft.Json;
using SQLite;

namespace Common.Caching
{
    public class CacheEntry<T>
    {
        static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };

        T data;
        bool hasData;
        string serialized;

        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        public string Serialized
        {
            get
            {
                if (serialized == null && hasData)
                {
                    serialized = JsonConvert.SerializeObject(data, SerializerSettings);
                }
                return serialized;
            }
            set
            {
                serialized = value;
                // Setting either side clears the other, so the two never disagree.
                data = default(T);
                hasData = false;
            }
        }

        [Ignore]
        public T Data
        {
            get
            {
                if (!hasData && serialized != null)
                {
                    data = JsonConvert.DeserializeObject<T>(serialized, SerializerSettings);
                    hasData = true;
                }
                return data;
            }
            set
            {
                data = value;
                hasData = true;
                serialized = null;
            }
        }

        // Call after changing Data in place, so the row is written with the changes
        public void ResetSerialized()
        {
            // The getter loads the value if needed and the setter drops the stored JSON, so the
            // next read of Serialized re-serializes the current state.
            Data = Data;
        }
    }
}
