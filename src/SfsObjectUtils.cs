/*
 * Converts SmartFox SFSObject and SFSArray payloads to plain .NET dictionaries and lists, and back
 * again, and also renders nested collections as text. Inbound, FromSFSObject reads the object's
 * wrapped entries through reflection, and FromWrapper and FromSFSArray recurse into nested objects
 * and arrays. Outbound, FromHash and FromArray call GetWrapper for each value. GetWrapper asks
 * GetSFSDataType for a type tag and first turns nested dictionaries and lists into SFSObject and
 * SFSArray. Every method is static and no state is shared between calls.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Object = System.Object;
using Sfs2X.Entities.Data;
using Studio;

public class SfsObjectUtils {
     /// <summary>
     /// Reads the SFSObject's field named dataHolder by reflection, cast to a key-to-wrapper
     /// dictionary, and unwraps each entry. Nested objects become nested dictionaries.
     /// </summary>
     public static Dictionary<string, object> FromSFSObject (SFSObject obj) {
        var dataHolder = (Dictionary<string, SFSDataWrapper>)GetField(obj, "dataHolder");
        var returnHash = new Dictionary<string, object>();

        foreach (KeyValuePair<string, SFSDataWrapper> entry in dataHolder)
            returnHash.Add(entry.Key, FromWrapper(entry.Value));

        return returnHash;
    }
     public static object FromWrapper (SFSDataWrapper wrapper) {
        var type = wrapper.Type;
        var data = wrapper.Data;

        // Scalars, strings and their typed arrays come back exactly as stored. Only the SFS_ARRAY
        // and SFS_OBJECT containers are rebuilt as List and Dictionary.
        switch ((SFSDataType)type) {
            case SFSDataType.NULL:
            case SFSDataType.BOOL:
            case SFSDataType.BOOL_ARRAY:
            case SFSDataType.BYTE:
            case SFSDataType.BYTE_ARRAY:
            case SFSDataType.INT:
            case SFSDataType.INT_ARRAY:
            case SFSDataType.LONG:
            case SFSDataType.LONG_ARRAY:
            case SFSDataType.SHORT:
            case SFSDataType.SHORT_ARRAY:
            case SFSDataType.UTF_STRING:
            case SFSDataType.UTF_STRING_ARRAY:
            case SFSDataType.DOUBLE:
            case SFSDataType.DOUBLE_ARRAY:
            case SFSDataType.FLOAT:
            case SFSDataType.FLOAT_ARRAY:
                return data;
            case SFSDataType.SFS_ARRAY:
                return FromSFSArray((SFSArray)data);
            case SFSDataType.SFS_OBJECT:
                return FromSFSObject((SFSObject)data);
            // CLASS payloads are only logged. They, and any unlisted type, fall through to the
            // null return.
            case SFSDataType.CLASS:
                DebugX.Log("Not sure how to handle this case, data type is Class");
                break;
            default:
                break;
        }
        return null;
    }
     public static List<object> FromSFSArray (SFSArray arr) {
        var list = new List<object>();

        // Walks indices 0..Size()-1 so that element order is kept, and unwraps each element
        // through FromWrapper.
        for (int i = 0; i < arr.Size(); i++)
            list.Add(FromWrapper(arr.GetWrappedElementAt(i)));

        return list;
    }
     /// <summary>
     /// Takes any enumerable of key/value items, such as a Dictionary or a Hashtable. Each value is
     /// wrapped by GetWrapper, so nested collections convert recursively.
     /// </summary>
     public static SFSObject FromHash (System.Collections.IEnumerable hash) {
        var sfsObject = new SFSObject();
        foreach (var obj in hash)
        {
            var objType = obj.GetType();
            // This exact-type test only matches KeyValuePair<string, object>. A Dictionary<string,
            // int> yields KeyValuePair<string, int>, so it goes to the reflection branch below.
            if (objType == typeof(KeyValuePair<string, object>))
            {
                var pair = (KeyValuePair<string, object>)obj;
                sfsObject.Put(pair.Key, GetWrapper(pair.Value));
            }
            else if (objType.IsGenericType && objType.GetGenericTypeDefinition() == typeof(KeyValuePair<,>))
            {
                // Any other KeyValuePair is read through its Key and Value properties. The cast
                // means a non-string key, such as an int, throws InvalidCastException.
                var key = objType.GetProperty("Key").GetValue(obj, null);
                var val = objType.GetProperty("Value").GetValue(obj, null);
                sfsObject.Put((string)key, GetWrapper(val));
            }
            else if (objType == typeof(DictionaryEntry))
            {
                // Hashtable enumerates DictionaryEntry items. Their keys must also be strings.
                var pair = (DictionaryEntry)obj;
                sfsObject.Put((string)pair.Key, GetWrapper(pair.Value));
            }
            else
            {
                // Items that are not key/value shaped are logged and skipped, so the result may
                // have fewer entries than the input.
                DebugX.Log("Unsupported HashItem:::" + objType);
            }
        }
        return sfsObject;
    }
     /// <summary>
     /// Produces the wrapper that SFSObject.Put and SFSArray.Add expect. The tag comes from
     /// GetSFSDataType.
     /// </summary>
     public static SFSDataWrapper GetWrapper (System.Object value) {
        var obj = value;
        var type = GetSFSDataType(obj);

        // Container tags require the payload itself to be converted first. For example, a
        // List<object> tagged SFS_ARRAY is rebuilt as an SFSArray before wrapping.
        switch (type)
        {
            case SFSDataType.SFS_OBJECT:
                obj = FromHash((System.Collections.IEnumerable)obj);
                break;
            case SFSDataType.SFS_ARRAY:
                obj = FromArray((System.Collections.IList)obj);
                break;
        }

        return new SFSDataWrapper(type, obj);
    }
     /// <summary>
     /// Maps a runtime value to a SmartFox type tag. The `is` tests match exact boxed types, so a
     /// uint or char falls to CLASS.
     /// </summary>
     public static SFSDataType GetSFSDataType (System.Object value) {
        if (value == null)
            return SFSDataType.NULL;

        if (value is bool)
            return SFSDataType.BOOL;
        if (value is bool[])
            return SFSDataType.BOOL_ARRAY;

        // byte[] is tested before the generic array check, so it stays BYTE_ARRAY instead of
        // becoming an SFS_ARRAY of single bytes.
        if (value is byte)
            return SFSDataType.BYTE;
        if (value is byte[])
            return SFSDataType.BYTE_ARRAY;

        if (value is double)
            return SFSDataType.DOUBLE;
        if (value is double[])
            return SFSDataType.DOUBLE_ARRAY;

        if (value is float)
            return SFSDataType.FLOAT;
        if (value is float[])
            return SFSDataType.FLOAT_ARRAY;

        if (value is int)
            return SFSDataType.INT;
        if (value is int[])
            return SFSDataType.INT_ARRAY;

        if (value is long)
            return SFSDataType.LONG;
        if (value is long[])
            return SFSDataType.LONG_ARRAY;

        if (value is short)
            return SFSDataType.SHORT;
        if (value is short[])
            return SFSDataType.SHORT_ARRAY;

        if (value is string)
            return SFSDataType.UTF_STRING;
        if (value is string[])
            return SFSDataType.UTF_STRING_ARRAY;

        // Only arrays that are not matched above reach this point, for example object[] or a
        // List<string>, which become SFS_ARRAY. Hashtable and Dictionary<,> become SFS_OBJECT.
        var type = value.GetType();
        if (isArrayType(type))
            return SFSDataType.SFS_ARRAY;
        if (isHashSetType(type))
            return SFSDataType.SFS_OBJECT;

        // Any other type, including other dictionary kinds, is logged and tagged CLASS. GetWrapper
        // then wraps the raw object.
        DebugX.Log("May not supported data type :: " + type);
        return SFSDataType.CLASS;
    }
     /// <summary>
     /// Wraps each element in list order. Nested dictionaries and lists recurse through GetWrapper.
     /// </summary>
     public static SFSArray FromArray (System.Collections.IList array) {
        var sfsArray = new SFSArray();

        foreach (var obj in array)
            sfsArray.Add(GetWrapper(obj));

        return sfsArray;
    }




 
     /// <summary>
     /// Formats a value for logging. p_level is the nesting depth, and each level adds one tab of
     /// indent.
     /// </summary>
     public static string DeepTrace (object p_obj, int p_level = 0) {
        const string IDENTIFIER = "\t";
        string identifier = Duplicate(IDENTIFIER, p_level);
        // If is null
        if (p_obj == null)
            return "null";

        // Primitives print with ToString and no indent. Strings are not primitive, so they reach
        // the final return and get the indent prefix.
        var type = p_obj.GetType();

        // Is primitive
        if (type.IsPrimitive)
            return p_obj.ToString();

        // Is IEnumerable / Collection / Array
        if (p_obj is IList)
        {
            var arr = p_obj as IList;

            // For example, a List<object> {1, 2} at level 0 gives "[\n\t1,\n\t2]", and an empty
            // list gives "[]".
            string str = identifier + "[";
            for (int i = 0; i < arr.Count; i++)
            {
                // A separator goes before every element except the first, so there is no trailing
                // comma.
                str += (i > 0 ? ",\n" : "\n");
                str += identifier + IDENTIFIER + DeepTrace(arr[i], p_level + 1);
            }

            return str + "]";
        }

        // Is KeyPairValue / Dictionary
        if (p_obj is IDictionary)
        {
            var dic = p_obj as IDictionary;

            string str = identifier + "{";

            bool isFirst = true;
            // The non-generic IDictionary enumerator yields DictionaryEntry items. Keys are
            // concatenated as text and values recurse one level deeper.
            foreach (DictionaryEntry item in dic)
            {
                str += (isFirst ? "\n" : ",\n");
                str += identifier + IDENTIFIER + item.Key + ":" + DeepTrace(item.Value, p_level + 1);
                isFirst = false;
            }

            return str + "}";
        }

        // Any other object falls back to its ToString, prefixed by the current indent.
        return identifier + p_obj;
    }

     /// <summary>
     /// Repeats p_str p_nTimes times. Zero or a negative count gives an empty string, for example
     /// Duplicate("\t", 2) gives two tabs.
     /// </summary>
     public static string Duplicate (string p_str, int p_nTimes) {
        string str = string.Empty;
        for (int i = 0; i < p_nTimes; i++)
            str += p_str;

        return str;
    }
     /// <summary>
     /// Only Hashtable and constructed Dictionary&lt;,&gt; count here. Other IDictionary
     /// implementations are not recognised.
     /// </summary>
     public static bool isHashSetType (Type typeT) {
        if (typeT == typeof(Hashtable)) return true;
        return typeT.IsGenericType && typeT.GetGenericTypeDefinition() == typeof(Dictionary<,>);
    }
     /// <summary>
     /// ArrayList, any array type and constructed List&lt;&gt; count as arrays. All of them
     /// implement IList, which FromArray relies on.
     /// </summary>
     public static bool isArrayType (Type typeT) {
        if (typeT == typeof(ArrayList)) return true;
        if (typeT == typeof(Array) || typeT.IsArray) return true;
        return typeT.IsGenericType && typeT.GetGenericTypeDefinition() == typeof(List<>);
    }

     /// <summary>
     /// Looks up a field by name on p_type, which defaults to the object's runtime type. p_type
     /// lets a caller target a declaring base type.
     /// </summary>
     public static object GetField (object p_obj, string p_name, BindingFlags? p_flags = null, Type p_type = null) {
        // A null object or empty name short-circuits with a boxed false. A missing field gives
        // null instead.
        if (p_obj == null || string.IsNullOrEmpty(p_name))
            return false;

        if (p_type == null)
            p_type = p_obj.GetType();
        // The default flags search public and non-public, instance and static fields.
        var field = p_type.GetField(p_name, p_flags.HasValue ? p_flags.Value : BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);

        if (field == null)
        {
            DebugX.Log(string.Format("GetField ErrorString : <{0}> does not contains a field with name <{1}>", p_type,
                p_name));
            return null;
        }

        // Reads the field from p_obj. For a static field, the instance argument is ignored.
        return field.GetValue(p_obj);
    }
}
