/*
 * Keeps disciplines, classifications and classification-to-layer-field mappings in SQLite, filled
 * either from those tables or from one remote call, and builds a TreeNode hierarchy from the
 * classifications. Both load paths set the same lists, rebuild the tree and rebuild the mapping
 * dictionary, so SaveToCache writes back whatever came in last. Each node's expanded state has its
 * own table: every user expand or collapse rewrites it, and a tree reset reads it back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Caching;
using Common.Controls.Tree;
using FM.Service;
using static FM.Service.WS;
using SQLite;
using Xamarin.Forms;

namespace FM.Assets.Caching
{
	public class AssetHierarchyCache : ProgramCacheBase
	{
		/// <summary>
		/// A new root replaces this on each rebuild, so a reference taken earlier keeps showing the
		/// old tree.
		/// </summary>
		public TreeNode ClassificationHierarchy;

		public List<DisciplineMobile> Disciplines { get; private set; }
		public List<ClassificationMobile> Classifications { get; private set; }
		/// <summary>
		/// Maps a classification MasterID to its layer field MasterIDs, grouped from flat rows on
		/// load and flattened back into rows on save.
		/// </summary>
		private Dictionary<int, List<int>> ClassificationLayerFieldMappingDict = new Dictionary<int, List<int>>();
		private Dictionary<int, ClassificationMobile> ClassificationDictionary = new Dictionary<int, ClassificationMobile>();

		public AssetHierarchyCache(ExtendedSQLiteConnection database)
			: base(database)
		{
			database.CreateTable<ClassificationEntry>();
			database.CreateTable<DisciplineEntry>();
			database.CreateTable<ClassificationMappingEntry>();
			database.CreateTable<ClassificationExpandedStateEntry>();
		}

		/// <summary>
		/// Returns true only when at least one classification was read, so an empty classification
		/// table counts as a miss even if disciplines or mappings exist.
		/// </summary>
		protected override bool LoadFromCache()
		{
			lock (Database)
			{
				Disciplines = Database
					.Table<DisciplineEntry>()
					.ToList()
					.Select(x => x.Data)
					.ToList();
				Classifications = Database.Table<ClassificationEntry>()
					.ToList()
					.Select(x => x.Data)
					.ToList();
				CreateClassificationHierarchy();

				var c = Database.Table<ClassificationMappingEntry>().ToList().Select(x => x.Data).ToList();
				// ToLookup groups rows sharing a ClassificationMasterID, e.g. (5,10) and (5,11)
				// become 5 → [10, 11].
				ClassificationLayerFieldMappingDict = c.ToLookup(x => x.ClassificationMasterID, x => x.LayerFieldMasterID).ToDictionary(x => x.Key, x => x.ToList());
			}

			return Classifications.Any();
		}

		public override void Clear()
		{
			lock (Database)
			{
				Database.DeleteAll<ClassificationEntry>();
				Database.DeleteAll<DisciplineEntry>();
				Database.DeleteAll<ClassificationMappingEntry>();
				Database.DeleteAll<ClassificationExpandedStateEntry>();
			}
		}

		/// <summary>
		/// Works in two passes: every classification becomes a node grouped under its
		/// ParentMasterID, then the group under 0 is attached to the root and descendants are
		/// pulled in by ID. Example: A (1, parent -1), B (2, parent 1), C (3, parent 99 absent)
		/// give {0: [A], 1: [B], 99: [C]}; the root gets A, A gets B, and C stays out of the tree
		/// but is still in ClassificationDictionary.
		/// </summary>
		private void CreateClassificationHierarchy()
		{
			// Detaches the handlers from the old root so expanding nodes of a discarded tree no
			// longer rewrites the saved state.
			if (ClassificationHierarchy != null)
			{
				ClassificationHierarchy.UserExpansionChanged -= ClassificationHierarchyOnExpandedStateChanged;
				ClassificationHierarchy.ResetExpandedStatus -= OnResetExpandedStatus;
			}
			ClassificationHierarchy = new TreeNode { IsExpanded = true };
			ClassificationHierarchy.UserExpansionChanged += ClassificationHierarchyOnExpandedStateChanged;
			ClassificationHierarchy.ResetExpandedStatus += OnResetExpandedStatus;
			var nodeDictionary = new Dictionary<int, List<TreeNode>>();
			ClassificationDictionary = new Dictionary<int, ClassificationMobile>();

            foreach (var sub in Classifications)
            {
                ClassificationDictionary[sub.MasterID] = sub;

                // Zero or negative parents become 0, the key for top-level nodes; this also
                // changes ParentMasterID on the classification object itself.
                if (sub.ParentMasterID <= 0)
                {
                    sub.ParentMasterID = 0;
                }

                if (!nodeDictionary.ContainsKey(sub.ParentMasterID))
                {
                    nodeDictionary[sub.ParentMasterID] = new List<TreeNode>();
                }

                var node = new TreeNode { Title = sub.Code + " " + sub.Name, IsSelectable = !sub.IsGroup, ID = sub.MasterID };
                nodeDictionary[sub.ParentMasterID].Add(node);
            }

			if (nodeDictionary.ContainsKey(0))
			{
				foreach (var sub in nodeDictionary[0])
				{
					AddChildRecursively(sub, nodeDictionary);
					ClassificationHierarchy.AddChild(sub);
				}
			}

			// Runs after the tree is complete; the root keeps IsExpanded true because only its
			// descendants are visited.
			LoadClassificationExpandedState();
		}

		private void OnResetExpandedStatus(object sender, EventArgs eventArgs)
		{
			LoadClassificationExpandedState();
		}

		private void ClassificationHierarchyOnExpandedStateChanged(object sender, EventArgs eventArgs)
		{
			SaveClassificationExpandedState();
		}

		private void AddChildRecursively(TreeNode node, Dictionary<int, List<TreeNode>> childViews)
		{
			if (!childViews.ContainsKey(node.ID))
			{
				return;
			}

			foreach (var view in childViews[node.ID])
			{
				node.AddChild(view);
				AddChildRecursively(view, childViews);
			}
		}

		/// <summary>
		/// On success replaces all three data sets and rebuilds the tree before signalling
		/// completion; failures go straight to LoadRemoteFailed.
		/// </summary>
		protected override void LoadRemoteData()
		{
			S.BeginGetAssetCacheData(LoadRemoteFailed, r =>
			{
				Disciplines = r.Disciplines;
				Classifications = r.Classifications;
				CreateClassificationHierarchy();

				ClassificationLayerFieldMappingDict = r.ClassificationMapping.ToLookup(x => x.ClassificationMasterID, x => x.LayerFieldMasterID)
							.ToDictionary(x => x.Key, x => x.ToList());

				FinishedUpdating(true);
			});
		}

		public ClassificationMobile GetClassification(int masterId)
		{
			if (!ClassificationDictionary.ContainsKey(masterId))
			{
				return null;
			}

			return ClassificationDictionary[masterId];
		}

		/// <summary>
		/// Returns the stored list itself when present, otherwise a new empty list, never null.
		/// </summary>
		public List<int> GetLayerFieldsForClassification(int classificationMasterID)
		{
			if (ClassificationLayerFieldMappingDict.ContainsKey(classificationMasterID))
			{
				return ClassificationLayerFieldMappingDict[classificationMasterID];
			}

			return new List<int>();
		}

		/// <summary>
		/// Only the data tables are wiped; the expanded-state table is left alone so the user's
		/// tree layout survives a refresh.
		/// </summary>
		protected override void SaveToCache()
		{
			DeleteAll();

			lock (Database)
			{
				Database.InsertAll(Disciplines.Select(x => new DisciplineEntry { Data = x }));
				Database.InsertAll(Classifications.Select(x => new ClassificationEntry { Data = x }));

				// One row per pair, the reverse of the grouping done on load.
				var mappingList = new List<ClassificationLayerFieldMapping>();
				foreach (var kvPair in ClassificationLayerFieldMappingDict)
				{
					foreach (var field in kvPair.Value)
					{
						mappingList.Add(new ClassificationLayerFieldMapping { ClassificationMasterID = kvPair.Key, LayerFieldMasterID = field });
					}
				}

				Database.InsertAll(mappingList.Select(x => new ClassificationMappingEntry { Data = x }));
			}
		}

		private void DeleteAll()
		{
			lock (Database)
			{
				Database.DeleteAll<DisciplineEntry>();
				Database.DeleteAll<ClassificationEntry>();
				Database.DeleteAll<ClassificationMappingEntry>();
			}
		}

		public void SaveClassificationExpandedState()
		{
			if (ClassificationHierarchy != null)
			{
				var list = new List<ClassificationExpandedStateEntry>();
				SaveClassificationExpandedState(list, ClassificationHierarchy.Children);
				lock (Database)
				{
					Database.DeleteAll<ClassificationExpandedStateEntry>();
					Database.InsertAll(list);
				}
			}
		}

		private void SaveClassificationExpandedState(List<ClassificationExpandedStateEntry> result, List<TreeNode> nodes)
		{
			foreach (var node in nodes)
			{
				result.Add(new ClassificationExpandedStateEntry{ClassificationMasterID = node.ID, IsExpanded = node.IsExpanded});
				SaveClassificationExpandedState(result, node.Children);
			}
		}

		/// <summary>
		/// A node without a saved row is collapsed, so with an empty state table everything below
		/// the root starts closed.
		/// </summary>
		public void LoadClassificationExpandedState()
		{
			if (ClassificationHierarchy == null)
			{
				return;
			}

			// ToLookup followed by First keeps the first row when an ID occurs twice, where
			// ToDictionary alone would throw.
			var dic = Database.Table<ClassificationExpandedStateEntry>().ToLookup(x => x.ClassificationMasterID)
				  .ToDictionary(x => x.Key, x => x.First());
			LoadClassificationExpandedState(ClassificationHierarchy.Children, dic);
		}

		private void LoadClassificationExpandedState(List<TreeNode> nodes, Dictionary<int, ClassificationExpandedStateEntry> entries)
		{
			foreach (var node in nodes)
			{
				node.IsExpanded = entries.ContainsKey(node.ID) && entries[node.ID].IsExpanded;
				LoadClassificationExpandedState(node.Children, entries);
			}
		}
	}

	internal class ClassificationEntry : CacheEntry<ClassificationMobile>
	{
	}

	internal class DisciplineEntry : CacheEntry<DisciplineMobile>
	{
	}

	internal class ClassificationMappingEntry : CacheEntry<ClassificationLayerFieldMapping>
	{
	}

	/// <summary>
	/// Stored as plain columns rather than a CacheEntry payload, one row per node below the root.
	/// </summary>
	internal class ClassificationExpandedStateEntry
	{
		public int ClassificationMasterID { get; set; }
		public bool IsExpanded { get; set; }
	}
}
