/*
 * Converts Hashtables, generic collections, arrays, ArrayLists and string dictionaries to and from
 * XML, JSON and a binary form. XML writing appends one container element with type attributes,
 * then one child per element or pair through the XMLWrite helpers, which hand each value's text to
 * StringSerializer. XML reading finds that container, resolves each item's type from a Type
 * attribute or a generic parameter, builds a default instance in XMLParse and lets
 * StringSerializer.UnSerializeS fill it. JSON goes through MiniJson, and the binary form is that
 * JSON text passed through BinarySerializer. Type names written by TypeName and GenericTypeName
 * are later resolved by Misc.GetType, so the two sides must agree on the format.
 */
using UnityEngine;
using System.Xml;
using System.Xml.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace JalbeVio.Data
{
#region COLLECTION_SERIALIZER

    public static class CollectionSerializer
    {
        // Serialize XML
#region XML_SERIALIZER

        public static void ToXML (this Hashtable obj, XmlDocument xmlDoc, XmlNode node)
        {
            // The container is appended under the caller's node. The Count attribute is only
            // informational: HashtableFromXML walks ChildNodes and never reads it.
            XmlNode listNode = xmlDoc.CreateElement ("Hashtable");
            node.AppendChild (listNode);
            listNode.Attributes.Append (xmlDoc.CreateAttribute ("Count")).Value = obj.Keys.Count.ToString ();

            IDictionaryEnumerator enumerator = obj.GetEnumerator ();
            while (enumerator.MoveNext ()) {
                // Each entry becomes a Pair element whose Key and Value both carry a Type
                // attribute, because a Hashtable has no static key or value type. HashtableFromXML
                // depends on those attributes to rebuild every entry.
                XMLWrite (enumerator, xmlDoc, listNode);
            }

        }

        /// <summary>
        /// When inheritableStoredType is true, elements may be subclasses of T, so each one gets
        /// its own Type attribute. FillICollectionFromXML takes the flag from its own parameter
        /// rather than from the InheritableStoredType marker, so callers must pass the same value
        /// when reading.
        /// </summary>
        public static void ToXML<T> (this ICollection<T> obj, XmlDocument xmlDoc, XmlNode node, bool inheritableStoredType)
        {
            XmlNode listNode = xmlDoc.CreateElement ("ICollection");
            listNode.Attributes.Append (xmlDoc.CreateAttribute ("ContainerType")).Value = GenericTypeName (obj.GetType ());
            listNode.Attributes.Append (xmlDoc.CreateAttribute ("Count")).Value = obj.Count.ToString ();
            listNode.Attributes.Append (xmlDoc.CreateAttribute ("Type")).Value = TypeName (typeof(T));
            if (inheritableStoredType) {
                listNode.Attributes.Append (xmlDoc.CreateAttribute ("InheritableStoredType"));
            }

            node.AppendChild (listNode);

            IEnumerator<T> enumerator = obj.GetEnumerator ();
            while (enumerator.MoveNext ()) {
                if (inheritableStoredType) {
                    // Calling with object as the generic argument makes typeof(T) ==
                    // typeof(object) inside XMLWrite, which is what triggers the per-element Type
                    // attribute.
                    XMLWrite<object> (enumerator.Current, xmlDoc, listNode);
                } else {
                    XMLWrite<T> (enumerator.Current, xmlDoc, listNode);
                }

            }
        }

        public static void ToXML<TKey, TValue> (this IDictionary<TKey, TValue> obj, XmlDocument xmlDoc, XmlNode node, bool inheritableKeyType, bool inheritableValueType)
        {
            XmlNode listNode = xmlDoc.CreateElement ("IDictionary");
            listNode.Attributes.Append (xmlDoc.CreateAttribute ("ContainerType")).Value = GenericTypeName (obj.GetType ());
            listNode.Attributes.Append (xmlDoc.CreateAttribute ("Count")).Value = obj.Count.ToString ();
            listNode.Attributes.Append (xmlDoc.CreateAttribute ("Count")).Value = obj.Count.ToString ();
            listNode.Attributes.Append (xmlDoc.CreateAttribute ("KeyType")).Value = TypeName (typeof(TKey));
            listNode.Attributes.Append (xmlDoc.CreateAttribute ("ValueType")).Value = TypeName (typeof(TValue));
            if (inheritableKeyType) {
                listNode.Attributes.Append (xmlDoc.CreateAttribute ("InheritableKeyType"));
            }
            if (inheritableValueType) {
                listNode.Attributes.Append (xmlDoc.CreateAttribute ("InheritableValueType"));
            }

            node.AppendChild (listNode);
            IEnumerator<KeyValuePair<TKey, TValue>> enumerator = obj.GetEnumerator ();
            while (enumerator.MoveNext ()) {
                // The four branches pick generic arguments so that XMLWrite writes a Type
                // attribute only on the side declared inheritable. For example, inheritableKeyType
                // true with inheritableValueType false tags each Key with its runtime type and
                // leaves each Value untagged.
                if (inheritableKeyType && inheritableValueType) {
                    XMLWrite<object, object> (enumerator.Current.Key, enumerator.Current.Value, xmlDoc, listNode);
                } else if (inheritableKeyType && !inheritableValueType) {
                    XMLWrite<object, TValue> (enumerator.Current.Key, enumerator.Current.Value, xmlDoc, listNode);
                } else if (!inheritableKeyType && inheritableValueType) {
                    XMLWrite<TKey, object> (enumerator.Current.Key, enumerator.Current.Value, xmlDoc, listNode);
                } else {
                    XMLWrite<TKey, TValue> (enumerator.Current.Key, enumerator.Current.Value, xmlDoc, listNode);
                }
            }
        }
#endregion

// Serialize JSON

#region JSON_SERIALIZER
        public static string ToJson (this Hashtable obj, bool indent)
        {
            // The indent flag maps to 0 when true and -1 when false. The same mapping is used by
            // every ToJson overload and by ToBinary.
            return MiniJson.JsonEncode (obj, (indent) ? 0 : -1);

        }

        public static string ToJson (this object[] obj, bool indent)
        {
            return MiniJson.JsonEncode (obj, (indent) ? 0 : -1);
        }

        public static string ToJson (this ArrayList obj, bool indent)
        {
            return MiniJson.JsonEncode (obj, (indent) ? 0 : -1);
        }

        public static string ToJson (this Dictionary<string, string> obj, bool indent)
        {
            return MiniJson.JsonEncode (obj, (indent) ? 0 : -1);
        }
#endregion
// Serialize BINARY

#region BINARY_SERIALIZER
        public static List<byte> ToBinary (this Hashtable obj, bool indent)
        {
            // The binary form is the JSON text serialized by BinarySerializer. HashtableFromBinary
            // reverses this by reading one string from position 0 and decoding it as JSON.
            string intermediateString = MiniJson.JsonEncode (obj, (indent) ? 0 : -1);
            return BinarySerializer.SerializeB (intermediateString);
        }
#endregion
#endregion





#region COLLECTION_DESERIALIZER

// XML DESERIALIZER
#region XML_DESERIALIZER

        public static Hashtable HashtableFromXML (this XmlNode HashTableNode)
        {
            // Accepts either the Hashtable element itself or its parent; in the second case the
            // first child is taken whatever its name. A parent with no children leads to an error
            // log, a Debug.Break that pauses the Unity editor, and a null return.
            XmlNode hashNode = null;
            if (HashTableNode.Name != "Hashtable") {
                if (HashTableNode.ChildNodes.Count > 0) {
                    hashNode = HashTableNode.FirstChild;
                }
            } else {
                hashNode = HashTableNode;
            }
            if (hashNode != null) {
                Hashtable obj = new Hashtable ();
                for (int i = 0; i < hashNode.ChildNodes.Count; i++) {

                    XmlNode keyNode = hashNode.ChildNodes [i].SelectSingleNode ("Key");
                    XmlNode valueNode = hashNode.ChildNodes [i].SelectSingleNode ("Value");
                    // Each child is expected to be a Pair with Key and Value children carrying
                    // Type attributes. Hashtable.Add throws on a duplicate key, so a document
                    // holding the same key twice fails here.
                    obj.Add (XMLParse (keyNode), XMLParse (valueNode)); 
                }
                return obj;
            } else {
                Logger.LogRed ("Error", "XMLNode read as Hastable " + HashTableNode.Name + " is invalid, please check it's loading way");
                UnityEngine.Debug.Break ();
                return null;
            }
        }

        /// <summary>
        /// The new() constraint lets XMLParse&lt;T&gt; build a fresh instance to fill. Node lookup
        /// follows the same rule as HashtableFromXML, except that a bad node is only logged and obj
        /// is left unchanged.
        /// </summary>
        public static void FillICollectionFromXML<T> (this XmlNode listNode, ICollection<T> obj, bool inheritableStoredType) where T : new()
        {
            XmlNode handyNode = null;
            if (listNode.Name != "ICollection") {
                if (listNode.ChildNodes.Count > 0) {
                    handyNode = listNode.FirstChild;
                }
            } else {
                handyNode = listNode;
            }
            if (handyNode != null) {
                for (int i = 0; i < handyNode.ChildNodes.Count; i++) {
                    XmlNode node = handyNode.ChildNodes [i];

                    // Inheritable elements are parsed from their own Type attribute and cast to T.
                    // The cast throws if the stored type is not assignable to T.
                    if (inheritableStoredType) {
                        obj.Add ((T)XMLParse (node));
                    } else {
                        obj.Add (XMLParse<T> (node));
                    }
                }
            } else {
                Logger.LogRed ("Error", "XMLNode read as ICollection " + listNode.Name + " is invalid, please check it's loading way");
            }
        }

        /// <summary>
        /// Mirrors FillICollectionFromXML for pairs. Each side is parsed from its Type attribute
        /// when declared inheritable, and from TKey or TValue otherwise.
        /// </summary>
        public static void FillIDictionaryFromXML<TKey, TValue> (this XmlNode dictionnaryNode, IDictionary<TKey, TValue> obj, bool inheritableKeyType, bool inheritableValueType)
        where TKey : new()
        where TValue : new()
        {
            XmlNode handyNode = null;
            if (dictionnaryNode.Name != "IDictionary") {
                if (dictionnaryNode.ChildNodes.Count > 0) {
                    handyNode = dictionnaryNode.FirstChild;
                }
            } else {
                handyNode = dictionnaryNode;
            }
            if (handyNode != null) {
                for (int i = 0; i < handyNode.ChildNodes.Count; i++) {


                    XmlNode currentNode = handyNode.ChildNodes [i];
                    TKey key;
                    if (inheritableKeyType) {
                        key = (TKey)XMLParse (currentNode.SelectSingleNode ("Key"));
                    } else {
                        key = XMLParse<TKey> (currentNode.SelectSingleNode ("Key"));
                    }

                    TValue value;
                    if (inheritableValueType) {
                        value = (TValue)XMLParse (currentNode.SelectSingleNode ("Value"));
                    } else {
                        value = XMLParse<TValue> (currentNode.SelectSingleNode ("Value"));
                    }

                    // Entries are added through the ICollection<KeyValuePair> overload. For a
                    // Dictionary, this throws on a duplicate key just as the indexer-free Add
                    // does.
                    obj.Add (new KeyValuePair<TKey, TValue> (key, value));
                }
            } else {
                Logger.LogRed ("Error", "XMLNode read as IDictionary " + dictionnaryNode.Name + " is invalid, please check it's loading way");
            }
        }

        /// <summary>
        /// Retrieve an IDictionary from an XML Node, includin real key and value types.
        /// This function is very slow as the container is made using reflexion.
        /// Use of a non-generic Hashtable would be faster.
        /// </summary>
        /// <returns>The I dictionary from XM.</returns>
        /// <param name="dictionnaryNode">Dictionnary node.</param>
        public static IDictionary<object, object> GetIDictionaryFromXML (this XmlNode dictionnaryNode)
        {
            Type keyType, valueType;
            // Discards the key and value types reported by the fuller overload.
            return GetIDictionaryFromXML (dictionnaryNode, out keyType, out valueType);
        }

        public static IDictionary<object, object> GetIDictionaryFromXML (this XmlNode dictionnaryNode, out Type keyType, out Type valueType)
        {
            Type dictionnaryType;
            // Discards the container type reported by the full overload.
            return GetIDictionaryFromXML (dictionnaryNode, out keyType, out valueType, out dictionnaryType);
        }


        /// <summary>
        /// Rebuilds a dictionary without compile-time types. ContainerType holds the open generic
        /// name, such as Dictionary`2, because Type.Name of a generic type carries only the arity
        /// suffix. That open type is then closed over object, object, so keys and values are stored
        /// boxed.
        /// </summary>
        public static IDictionary<object, object> GetIDictionaryFromXML (this XmlNode dictionnaryNode, out Type keyType, out Type valueType, out Type dictionnaryType)
        {
            XmlNode handyNode = null;
            if (dictionnaryNode.Name != "IDictionary") {
                if (dictionnaryNode.ChildNodes.Count > 0) {
                    handyNode = dictionnaryNode.FirstChild;
                }
            } else {
                handyNode = dictionnaryNode;
            }
            if (handyNode != null) {

                // Without ContainerType, the container cannot be built, so all three out values
                // are set to null before returning.
                if (handyNode.Attributes ["ContainerType"] == null) {
                    Logger.LogRed ("CollectionSerializer::Unserialized - No type Configuration Found");
                    UnityEngine.Debug.Break ();
                    keyType = null;
                    valueType = null;
                    dictionnaryType = null;
                    return null;
                }

                dictionnaryType = Misc.GetType (handyNode.Attributes ["ContainerType"].Value);
                if (dictionnaryType == null) {
                    Logger.LogRed ("CollectionSerializer::Unserialized - No type Found corresponding to " + handyNode.Name);
                    UnityEngine.Debug.Break ();
                    keyType = null;
                    valueType = null;
                    return null;
                }

                if (handyNode.Attributes ["KeyType"] == null || handyNode.Attributes ["ValueType"] == null) {
                    Logger.LogRed ("CollectionSerializer::Unserialized - No type Attribute Found");
                    UnityEngine.Debug.Break ();
                    keyType = null;
                    valueType = null;
                    return null;

                }

                // The InheritableKeyType marker is matched only for its presence, since the writer
                // appends it with no value. Setting keyType to object makes XMLParse read each
                // Key's own Type attribute instead of the declared KeyType.
                if (handyNode.Attributes ["InheritableKeyType"] != null) {
                    keyType = typeof(object);
                } else {
                    keyType = Misc.GetType (handyNode.Attributes ["KeyType"].Value);
                }

                if (handyNode.Attributes ["InheritableValueType"] != null) {
                    valueType = typeof(object);
                } else {
                    valueType = Misc.GetType (handyNode.Attributes ["ValueType"].Value);
                }

                if (keyType == null || valueType == null) {
                    Logger.LogRed ("CollectionSerializer::Unserialized - " + handyNode.Attributes ["KeyType"].Value + handyNode.Attributes ["KeyType"].Value + " or " + handyNode.Attributes ["ValueType"].Value + " is unsupported");
                    UnityEngine.Debug.Break ();
                    return null;
                }

                // The container type must implement IDictionary<TKey, TValue> for the closed
                // object, object type to cast. For example, Dictionary`2 becomes
                // Dictionary<object, object>.
                IDictionary<object, object> obj = Activator.CreateInstance (dictionnaryType.MakeGenericType (typeof(object), typeof(object))) as IDictionary<object, object>;

                for (int i = 0; i < handyNode.ChildNodes.Count; i++) {
                    XmlNode currentNode = handyNode.ChildNodes [i];

                    // Each key and value is parsed with the resolved type and boxed into the
                    // object-keyed container.
                    obj.Add (XMLParse (currentNode.SelectSingleNode ("Key"), keyType), XMLParse (currentNode.SelectSingleNode ("Value"), valueType));
                }
                return obj;
            } else {
                Logger.LogRed ("Error", "XMLNode read as IDictionary " + dictionnaryNode.Name + " is invalid, please check it's loading way");
                keyType = null;
                valueType = null;
                dictionnaryType = null;
                return null;
            }
        }

        #endregion

// JSON Deserializer
#region JSON_HASHTABLE_DESERIALIZER

        public static Hashtable HashtableFromJson (this string json)
        {
            // The result is null whenever the decoder returns something other than a Hashtable for
            // the top-level value.
            return MiniJson.JsonDecode (json) as Hashtable;
        }

        public static ArrayList ArrayListFromJson (this string json)
        {
            // The result is null whenever the decoder returns something other than an ArrayList
            // for the top-level value.
            return MiniJson.JsonDecode (json) as ArrayList;
        }
#endregion

// BINARY Deserializer
#region BINARY_HASHTABLE_DESERIALIZER

        public static Hashtable HashtableFromBinary (this List<byte> bin)
        {
            int position = 0;
            string intermediateString = "";
            // Reading starts at the first byte; position is advanced by BinarySerializer but is
            // not used afterwards.
            BinarySerializer.UnSerializeB (bin, ref position, out intermediateString);
            return MiniJson.JsonDecode (intermediateString) as Hashtable;
        }
#endregion
#endregion




#region HELPER_METHODS

        /// <summary>
        /// Writes one Pair for a Hashtable entry with both sides tagged by runtime type.
        /// </summary>
        static void XMLWrite (IDictionaryEnumerator pair, XmlDocument xmlDoc, XmlNode tableNode)
        {
            XmlNode containerPairNode = xmlDoc.CreateElement ("Pair");
            tableNode.AppendChild (containerPairNode);
            XmlNode keyNode = xmlDoc.CreateElement ("Key");
            containerPairNode.AppendChild (keyNode);
            keyNode.Attributes.Append (xmlDoc.CreateAttribute ("Type")).Value = TypeName (pair.Key.GetType ());
            keyNode.InnerText = StringSerializer.SerializeS (pair.Key, xmlDoc, tableNode);


            XmlNode valueNode = xmlDoc.CreateElement ("Value");
            containerPairNode.AppendChild (valueNode);
            valueNode.Attributes.Append (xmlDoc.CreateAttribute ("Type")).Value = TypeName (pair.Value.GetType ());
            // A nested Hashtable is handed valueNode so StringSerializer can append child
            // elements. InnerText is not assigned in that case, because setting InnerText replaces
            // every child node. XMLParse later finds that nested content through its Hashtable
            // child element.
            if (pair.Value is Hashtable) {
                StringSerializer.SerializeS (pair.Value, xmlDoc, valueNode);
            } else {
                valueNode.InnerText = StringSerializer.SerializeS (pair.Value, xmlDoc, valueNode);
            }
        }

        static void XMLWrite<T> (T element, XmlDocument xmlDoc, XmlNode collectionNode)
        {
            // A Type attribute is written only when T is object, which is the inheritable case
            // chosen by ToXML.
            XmlNode elementNode = xmlDoc.CreateElement ("Element");
            if (typeof(T) == typeof(object)) {
                elementNode.Attributes.Append (xmlDoc.CreateAttribute ("Type")).Value = TypeName (element.GetType ());
            }
            collectionNode.AppendChild (elementNode);
            // Follows the same nested-Hashtable rule as the value of a Hashtable entry: child
            // elements instead of inner text.
            if (element is Hashtable) {
                StringSerializer.SerializeS (element, xmlDoc, elementNode);
            } else {
                elementNode.InnerText = StringSerializer.SerializeS (element, xmlDoc, elementNode);
            }

        }

        static void XMLWrite<TKey, TValue> (TKey key, TValue value, XmlDocument xmlDoc, XmlNode tableNode)
        {
            XmlNode containerPairNode = xmlDoc.CreateElement ("Pair");
            tableNode.AppendChild (containerPairNode);
            XmlNode keyNode = xmlDoc.CreateElement ("Key");
            if (typeof(TKey) == typeof(object)) {
                keyNode.Attributes.Append (xmlDoc.CreateAttribute ("Type")).Value = TypeName (key.GetType ());
            }
            containerPairNode.AppendChild (keyNode);
            // Keys are written with the single-argument SerializeS and stored as flat text only,
            // unlike values, which may be nested elements.
            keyNode.InnerText = StringSerializer.SerializeS (key);


            XmlNode valueNode = xmlDoc.CreateElement ("Value");
            // Only inheritable sides carry a Type attribute, matching the reader, which consults
            // the attribute only when the declared type is object.
            if (typeof(TValue) == typeof(object)) {
                valueNode.Attributes.Append (xmlDoc.CreateAttribute ("Type")).Value = TypeName (value.GetType ());
            }
            containerPairNode.AppendChild (valueNode);
            if (value is Hashtable) {
                StringSerializer.SerializeS (value, xmlDoc, valueNode);
            } else {
                valueNode.InnerText = StringSerializer.SerializeS (value, xmlDoc, valueNode);
            }
        }

        static object XMLParse (XmlNode node)
        {
            // Resolves the type from the node's own Type attribute before parsing.
            return XMLParse (node, GetValueType (node));
        }

        /// <summary>
        /// Builds a default boxed value of the requested type, then lets UnSerializeS overwrite it
        /// by reference from the node text. For example, int starts as a boxed 0 and UnSerializeS
        /// reads the text from position 0 into it.
        /// </summary>
        static object XMLParse (XmlNode node, Type type)
        {
            int position = 0;
            object struct_obj = null;
            // Object means the type is unknown statically, so the node's Type attribute decides
            // instead.
            if (type == typeof(object)) {
                return XMLParse (node);
            }

            // Primitives
            if (type == typeof(string)) {
                struct_obj = "";
            } else if (type == typeof(bool)) {
                struct_obj = false;
            } else if (type == typeof(float)) {
                struct_obj = 0f;
            } else if (type == typeof(double)) {
                struct_obj = 0d;
            } else if (type == typeof(long)) {
                struct_obj = (long)0;
            } else if (type == typeof(int)) {
                struct_obj = (int)0;
            } else if (type == typeof(uint)) {
                struct_obj = (uint)0;
            } else if (type == typeof(short)) {
                struct_obj = (short)0;
            } else if (type == typeof(byte)) {
                struct_obj = (byte)0;

            // Vector3
            } else if (type == typeof(Vector3)) {
                struct_obj = new Vector3();

            // HashTable
            } else if (type == typeof(Hashtable)) {
                // Nested tables are stored as a Hashtable child element rather than text, so they
                // are parsed structurally instead of through UnSerializeS.
                return HashtableFromXML (node.SelectSingleNode ("Hashtable"));

            // Final Extraction
            } else {

                // Any other type needs a public parameterless constructor. Otherwise the error is
                // logged, the editor is paused and null is returned.
                if (type.GetConstructor (System.Type.EmptyTypes) == null) {
                    Logger.LogRed ("CollectionSerializer::Unserialized - Type Need to be Hardcoded, or need Constructor(void) : " + type.ToString ());
                    UnityEngine.Debug.Break ();
                    return null;
                }

                struct_obj = Activator.CreateInstance (type);
            }
            StringSerializer.UnSerializeS (node.InnerText, ref position, ref struct_obj);
            return struct_obj;
        }

        static T XMLParse<T> (XmlNode node)  where T : new()
        {
            int position = 0;
            // For value types, default(T) is non-null and is boxed as the starting value;
            // reference types get a new T() instead. The boxed object is passed by ref so
            // UnSerializeS can replace it, and the final cast unboxes or downcasts the result.
            object struct_obj = (default(T) != null) ? (default(T)) : new T ();
            StringSerializer.UnSerializeS (node.InnerText, ref position, ref struct_obj);
            return (T)struct_obj;
        }

        /// <summary>
        /// Reads the Type attribute written by TypeName and resolves it. A missing attribute or an
        /// unknown name is logged, pauses the editor and yields null.
        /// </summary>
        static Type GetValueType (this XmlNode node)
        {
            if (node.Attributes ["Type"] == null) {
                Logger.LogRed ("CollectionSerializer::Unserialized - No type Attribute Found");
                UnityEngine.Debug.Break ();
                return null;
            }
            string nodeTypeName = node.Attributes ["Type"].Value;
            Type type = Misc.GetType (nodeTypeName);
            if (type == null) {
                Logger.LogRed ("CollectionSerializer::Unserialized - " + node.Attributes ["Type"].Value + " is unsupported");

                UnityEngine.Debug.Break ();
                return null;
            }
            return type;
        }

        /// <summary>
        /// Shortens non-generic names to the type name plus assembly name, dropping version,
        /// culture and key. For example, a five-part assembly-qualified name for System.Int32
        /// becomes its first two comma-separated parts, with the second part keeping its leading
        /// space. Generic types keep the full name because their type arguments contain commas of
        /// their own.
        /// </summary>
        static string TypeName (Type type)
        {
            string typeName = "";
            string[] splitted = type.AssemblyQualifiedName.Split (new char[] { ',' });
            if (splitted.Length > 2 && !type.IsGenericType) {
                typeName = splitted [0] + ", " + splitted [1];
            } else {
                typeName = type.AssemblyQualifiedName;
            }
            return typeName;
        }

        static string GenericTypeName (Type type)
        {
            // Combines the namespace, the open-style Name (such as Dictionary`2) and the full
            // assembly display name. Type arguments are left out because GetIDictionaryFromXML
            // closes the type itself.
            return type.Namespace + "." + type.Name + ", " + type.Assembly.GetName ();
        }

#endregion
	
    }

}
