/*
 * Keeps the layer fields in memory, grouped by object type, and fills them from a web service call
 * or from rows stored in the SQLite table of LayerFieldEntry. LoadRemoteData picks the help-desk
 * request or the general request by WS.IsHelpDesk. Both callbacks pass the result through
 * UpdateLayerFields before calling FinishedUpdating(true). SaveToCache and LoadFromCache move the
 * flattened fields to and from the table under a lock on the shared Database connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Caching;
using Common.Models;
using Common.Utilities;
using FM.Service;
using SQLite;

namespace FM.Common.Caching
{
    public class LayerFieldCache : ProgramCacheBase
    {
        public static LayerFieldCache Instance;

        public Dictionary<CalbedexFmObjectTypeEnum, List<LayerFieldMobile>> LayerFields { get; private set; }

        /// <summary>
        /// CreateTable makes sure the entry table exists before any save or load uses it; the
        /// returned value is not needed.
        /// </summary>
        public LayerFieldCache(ExtendedSQLiteConnection database) : base(database)
        {
            // ReSharper disable once UnusedVariable
            var res = Database.CreateTable<LayerFieldEntry>();
        }

        protected override void LoadRemoteData()
        {
            if (WS.IsHelpDesk)
            {
                WS.S.BeginGetHelpDeskLayerFields(LoadRemoteFailed, layerFields =>
                {
                    UpdateLayerFields(layerFields);
                    FinishedUpdating(true);
                });
            }
            else
            {
                WS.S.BeginGetLayerfieldConfiguration(LoadRemoteFailed, r =>
                {
                    UpdateLayerFields(r.AllLayerFields);
                    FinishedUpdating(true);
                });
            }
        }

        /// <summary>
        /// Sorts by SortOrder and then buckets the fields by ObjectType, so each list keeps that
        /// order; OrderBy is stable, so fields with equal SortOrder keep their incoming order. Null
        /// or empty input also deletes the stored rows and leaves an empty dictionary rather than
        /// null.
        /// </summary>
        private void UpdateLayerFields(IEnumerable<LayerFieldMobile> layerFields)
        {
            if (layerFields == null || !layerFields.Any())
            {
                Clear();
                LayerFields = new Dictionary<CalbedexFmObjectTypeEnum, List<LayerFieldMobile>>();
                return;
            }

            layerFields = layerFields.OrderBy(x => x.SortOrder).ToList() ?? new List<LayerFieldMobile>();

            var layerFieldsByType = new Dictionary<CalbedexFmObjectTypeEnum, List<LayerFieldMobile>>();
            foreach (var item in layerFields)
            {
                if (!layerFieldsByType.ContainsKey(item.ObjectType))
                {
                    layerFieldsByType[item.ObjectType] = new List<LayerFieldMobile>();
                }
                layerFieldsByType[item.ObjectType].Add(item);
            }
            LayerFields = layerFieldsByType;
        }

        protected override void SaveToCache()
        {
            if (LayerFields == null)
            {
                return;
            }
            // Delete and insert run inside one lock, so the whole table is replaced with the
            // flattened fields of every type.
            lock (Database)
            {
                Database.DeleteAll<LayerFieldEntry>();
                Database.InsertAll(LayerFields.Values.SelectMany(x=>x).Select(x=>new LayerFieldEntry{Data = x}));
            }
        }

        protected override bool LoadFromCache()
        {
            lock (Database)
            {
                var fields = Database.Table<LayerFieldEntry>().ToList().Select(x => x.Data).ToList();
                UpdateLayerFields(fields);
                // Reports whether any rows were read; an empty table also goes through the empty
                // branch of UpdateLayerFields.
                return fields.Any();
            }
        }

        public override void Clear()
        {
            lock (Database)
            {
                Database.DeleteAll<LayerFieldEntry>();
            }
        }

        /// <summary>
        /// Returns the cached list itself, not a copy, so a caller's changes reach the cache; an
        /// unknown type or a missing dictionary gives a new empty list.
        /// </summary>
        public List<LayerFieldMobile> GetLayerFields(CalbedexFmObjectTypeEnum objectType)
        {
            if (LayerFields != null && LayerFields.ContainsKey(objectType))
            {
                return LayerFields[objectType];
            }
            return new List<LayerFieldMobile>();
        }

        public List<LayerFieldMobile> GetLayerFields(CalbedexFmObjectTypeEnum objectType, List<int> masterIds)
        {
            return GetLayerFields(objectType).Where(x => masterIds.Contains(x.MasterID)).ToList();
        }
    }
}
