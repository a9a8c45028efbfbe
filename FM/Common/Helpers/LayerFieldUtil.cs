/*
 * Reads and writes per-field values in a list of layer field instances, matched by the field's
 * MasterID. Every setter goes through GetLayerFieldInstance, which finds the first matching
 * instance or adds a new one, and then sets the typed value together with a TextValue string. The
 * getters read the first match, and the boolean and date getters fall back to parsing the field's
 * DefaultValue. Tree-typed values nest through Children: a depth-first search resolves a MasterID
 * to its value, and GetHierarchicalTree builds TreeNode trees that are cached per field in a
 * static dictionary shared by all callers.
 */
using System;
using System.Collections.Generic;
using Common.Controls.Tree;
using FM.Service;
using Common.Utilities;
using System.Linq;
using Common.Controls.Form;

namespace FM.Common.Helpers
{
    class LayerFieldUtil
    {
        /// <summary>
        /// Keyed by field MasterID; GetHierarchicalTree fills it and hands back the stored root on
        /// later calls for the same MasterID without rebuilding it.
        /// </summary>
        private static Dictionary<int, TreeNode> LayerFieldTreeDictionary = new Dictionary<int, TreeNode>();
        /// <summary>
        /// Only TextValue changes. The instance returned is the one held in layerData, whether it
        /// was found or just added.
        /// </summary>
        public static LayerFieldInstanceMobile SetLayerFieldStringValue(ref List<LayerFieldInstanceMobile> layerData,
            LayerFieldMobile layerField, string value)
        {
            var dataValue = GetLayerFieldInstance(ref layerData,layerField);
            dataValue.TextValue = value;
            return dataValue;
        }
        
        public static LayerFieldInstanceMobile SetLayerFieldBooleanValue(ref List<LayerFieldInstanceMobile> layerData,
            LayerFieldMobile layerField, bool value)
        {
            var dataValue = GetLayerFieldInstance(ref layerData,layerField);
            dataValue.BoolValue = value;
            // Stored twice: BoolValue for typed reads, and TextValue as bool.ToString gives it,
            // "True" or "False".
            dataValue.TextValue = value.ToString();
            return dataValue;
        }
        

        public static LayerFieldInstanceMobile SetLayerFieldEnumValue(ref List<LayerFieldInstanceMobile> layerData,
            LayerFieldMobile layerField, LayerFieldValueMobile value)
        {
            var dataValue = GetLayerFieldInstance(ref layerData,layerField);
            // A null value sets both TextValue and SelectedValueMasterID to null instead of
            // throwing.
            dataValue.TextValue= value?.Value;
			dataValue.SelectedValueMasterID = value?.MasterID;
            return dataValue;
        }

        public static LayerFieldInstanceMobile SetLayerFieldTreeValue(ref List<LayerFieldInstanceMobile> layerData,
            LayerFieldMobile layerField, int selectedValueMasterId)
        {
            var dataValue = GetLayerFieldInstance(ref layerData, layerField);
            var valueNode = GetLayerFieldTreeValue(layerField, selectedValueMasterId);
            // An id absent from the tree still gets stored. For example, id 42 with no match gives
            // TextValue "" and SelectedValueMasterID 42.
            dataValue.TextValue = valueNode?.Value ?? "";
            dataValue.SelectedValueMasterID = selectedValueMasterId;
            return dataValue;
        }
        
        public static LayerFieldInstanceMobile SetLayerFieldDateValue(ref List<LayerFieldInstanceMobile> layerData,
            LayerFieldMobile layerField, DateTime value)
        {
            var dataValue = GetLayerFieldInstance(ref layerData, layerField);
            dataValue.DateValue = value;
            // DateTime.ToString formats with the current culture, so the text differs between
            // device locales.
            dataValue.TextValue= value.ToString();
            return dataValue;
        }
        
        /// <summary>
        /// The list is passed by ref so that a null list can be replaced by a new one the caller
        /// then holds.
        /// </summary>
        private static LayerFieldInstanceMobile GetLayerFieldInstance(ref List<LayerFieldInstanceMobile> layerData,
            LayerFieldMobile layerField)
        {
            // Only the first match is used; any later duplicates for the same MasterID are left as
            // they are.
            var layerFieldInstance = layerData?.FirstOrDefault(x=>x.LayerFieldMasterID == layerField.MasterID);
            if (layerFieldInstance == null)
            {
                layerFieldInstance = new LayerFieldInstanceMobile
                {
                    LayerFieldMasterID = layerField.MasterID,
                    AssignedObjectType = CalbedexFmObjectTypeEnum.OAM_WorkOrder,
                    LayerFieldType = layerField.LayerFieldType
                };

                if (layerData == null)
                    layerData = new List<LayerFieldInstanceMobile>();

                layerData.Add(layerFieldInstance);
            }

            return layerFieldInstance;
        }
        
        public static string GetLayerFieldStringValue(List<LayerFieldInstanceMobile> layerData,
            LayerFieldMobile layerField)
        {
            return layerData?.FirstOrDefault(x=>x.LayerFieldMasterID == layerField.MasterID)?.TextValue;
        }
        
        public static int GetLayerFieldEnumValue(List<LayerFieldInstanceMobile> layerData,
            LayerFieldMobile layerField)
        {
            // Returns 0 when the list is null, no instance matches, or the match has no
            // SelectedValueMasterID.
            return layerData?.FirstOrDefault(x=>x.LayerFieldMasterID == layerField.MasterID)?.SelectedValueMasterID ?? 0;
        }
        
        public static bool GetLayerFieldBooleanValue(List<LayerFieldInstanceMobile> layerData,
            LayerFieldMobile layerField)
        {
            var instance = layerData?.FirstOrDefault(x=>x.LayerFieldMasterID == layerField.MasterID);
            var value = instance?.BoolValue ?? false;
            // The default applies only when no instance exists; an existing instance keeps its own
            // value. bool.Parse throws FormatException on text other than "true" or "false", in
            // any case.
            if (instance == null && !string.IsNullOrEmpty(layerField.DefaultValue))
            {
                value = bool.Parse(layerField.DefaultValue);
            }
            return value;
        }
        
        public static DateTime? GetLayerFieldDateValue(List<LayerFieldInstanceMobile> layerData,
            LayerFieldMobile layerField)
        {
            var value = layerData?.FirstOrDefault(x=>x.LayerFieldMasterID == layerField.MasterID)?.DateValue;
            // Unlike the boolean getter, the default also applies when an instance exists but has
            // no DateValue. DateTime.Parse reads it in the current culture and throws
            // FormatException on unparseable text.
            if (!value.HasValue && !string.IsNullOrEmpty(layerField.DefaultValue))
            {
                value = DateTime.Parse(layerField.DefaultValue);
            }
            return value;
        }

        public static LayerFieldMobile GetLayerFieldFromInstance(List<LayerFieldMobile> layerFields,
            LayerFieldInstanceMobile lfi)
        {
            // Returns null when no field matches.
            return layerFields.FirstOrDefault(x => x.MasterID == lfi.LayerFieldMasterID);
        }


        public static void ClearLayerFieldValue(List<LayerFieldInstanceMobile> layerData,
            LayerFieldMobile layerField)
        {
            // Matches are collected first because removing from a List inside its own foreach
            // throws InvalidOperationException. All duplicates are removed, not only the first.
            var list = new List<LayerFieldInstanceMobile>();
            foreach (var layerFieldInstance in layerData)
            {
                if (layerFieldInstance.LayerFieldMasterID == layerField.MasterID)
                {
                    list.Add(layerFieldInstance);
                }
            }

            foreach (var layerFieldInstance in list)
            {
                layerData.Remove(layerFieldInstance);
            }
            
        }

        public static LayerFieldValueMobile GetLayerFieldTreeValue(LayerFieldMobile layerField,int selectedValueMasterID)
        {
            return GetLayerFieldTreeValue(layerField.LayerFieldValues,selectedValueMasterID);
        }

        /// <summary>
        /// Pre-order depth-first search: each value is checked before its Children, and an earlier
        /// sibling's whole subtree before later siblings.
        /// </summary>
        private static LayerFieldValueMobile GetLayerFieldTreeValue(List<LayerFieldValueMobile> values, int selectedValueMasterID)
        {
            foreach (var value in values)
            {
                if (value.MasterID == selectedValueMasterID) return value;
                
                var retVal = GetLayerFieldTreeValue(value.Children,selectedValueMasterID);
                if (retVal != null)
                    return retVal;
            }
            return null;
        }
        
        /// <summary>
        /// The root has no title, is not selectable and starts expanded. Later calls for the same
        /// field return this same instance, so every caller shares one tree.
        /// </summary>
        public static TreeNode GetHierarchicalTree(LayerFieldMobile layerField)
        {
            if (LayerFieldTreeDictionary.ContainsKey(layerField.MasterID))
            {
                return LayerFieldTreeDictionary[layerField.MasterID];
            }
            var node = new TreeNode
            {
                IsExpanded = true
            };
            foreach (var lfValue in layerField.LayerFieldValues)
            {
                var n = GetTreeNode(lfValue);
                node.AddChild(n);
            }

            LayerFieldTreeDictionary[layerField.MasterID] = node;
            return node;
        }

        /// <summary>
        /// Each node's ID is the value's MasterID, so a picked node's ID can be passed to
        /// SetLayerFieldTreeValue.
        /// </summary>
        private static TreeNode GetTreeNode(LayerFieldValueMobile lfValue)
        {
            var node = new TreeNode
            {
                Title = lfValue.Value,
                IsSelectable = true,
                ID = lfValue.MasterID
            };
            foreach (var child in lfValue.Children)
            {
                node.AddChild(GetTreeNode(child));
            }
            return node;
        }
    }


}
