/*
 * Generic lookup over a list of records loaded from JSON, where PK names the JSON property that
 * acts as the key and Items holds the records. GetFieldNameByJsonAttribute maps that JSON name to
 * the public field that carries the matching JsonProperty attribute. GetPKValue reads that field
 * by reflection. FindByPK uses a dictionary built from those values on its first call.
 * FindMultipleByPK scans Items directly instead of the dictionary, so it returns every record with
 * the given key value.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata
{
    public class BaseGameData<T, E>
    {
        [JsonProperty("pk")]
        public string PK;

        [JsonProperty("items")]
        public List<T> Items;

        /// <summary>
        /// Built once, lazily, by CreateIndex, so records added to Items afterwards are not
        /// indexed.
        /// </summary>
        private Dictionary<E, T> _index;

        public T FindByPK(E id)
        {
            if (_index == null)
            {
                CreateIndex();
            }

            if (!_index.ContainsKey(id))
            {
                return default(T);
            }

            return _index[id];
        }

        public List<T> FindMultipleByPK(E id)
        {
            List<T> result = new List<T>();
            if (id == null)
            {
                return result;
            }

            for (int i = 0; i < Items.Count; i++)
            {
                T item = Items[i];
                if (id.Equals(GetPKValue(item)))
                {
                    result.Add(item);
                }
            }

            return result;
        }

        /// <summary>
        /// If no field carries the PK name, the index stays empty and every FindByPK returns
        /// default. Two records with the same key value make Dictionary.Add throw.
        /// </summary>
        private void CreateIndex()
        {
            _index = new Dictionary<E, T>();

            string fieldName = GetFieldNameByPK();
            if (fieldName == null)
            {
                return;
            }

            for (int i = 0; i < Items.Count; i++)
            {
                T item = Items[i];
                _index.Add(GetPKValue(item), item);
            }
        }

        private string GetFieldNameByPK()
        {
            Type type = typeof(T);
            string fieldName = GetFieldNameByJsonAttribute(type, PK);

            return fieldName;
        }

        private E GetPKValue(T item)
        {
            FieldInfo field = item.GetType().GetField(GetFieldNameByPK());
            E value = (E)field.GetValue(item);

            return value;
        }

        /// <summary>
        /// The match is case-sensitive, so for example PK "id" on GemData resolves to the field ID.
        /// Only public fields are searched, and null means no field matched.
        /// </summary>
        private static string GetFieldNameByJsonAttribute(Type type, string jsonAttribute)
        {
            FieldInfo[] fields = type.GetFields();
            for (int fieldNameIndex = 0; fieldNameIndex < fields.Length; fieldNameIndex++)
            {
                JsonPropertyAttribute[] attributes = (JsonPropertyAttribute[])fields[fieldNameIndex].GetCustomAttributes(typeof(JsonPropertyAttribute), false);
                if (attributes.Length == 0)
                {
                    continue;
                }

                for (int attributeIndex = 0; attributeIndex < attributes.Length; attributeIndex++)
                {
                    if (attributes[attributeIndex].PropertyName == jsonAttribute)
                    {
                        return fields[fieldNameIndex].Name;
                    }
                }
            }

            return null;
        }
    }
}
