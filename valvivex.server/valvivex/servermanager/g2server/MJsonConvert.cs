/*
 * Converts JSON to and from a subtree of subscript paths and string values, using the MSQL subtree
 * reader and writer. Json2mSubtree flattens a reduced copy of the JSON into path/value pairs
 * through dump, sorts them with compareReference, and writes them after the root value.
 * MSubtree2json nests each path back into JObjects, with the leaf value under an empty-named
 * property. Both directions use optimizeJson, which folds objects into values or arrays.
 */
using MSQL.MLang;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace valvivex.servermanager.g2server
{
  public class MJsonConvert
  {
    /// <summary>
    /// The input is deep-cloned because optimizeJson replaces nodes in place, so the caller's tree
    /// stays unchanged. optimizeJson never replaces the root, so a top-level empty-named property
    /// survives and becomes the root value.
    /// </summary>
    public static string Json2mSubtree(JContainer inputJsonA, MSQL.IMSubtreeWriter resultW)
    {
      JContainer inputJson = (JContainer)inputJsonA.DeepClone();
      optimizeJson(inputJson);

      Stack<MValue> names = new Stack<MValue>();
      List<KeyValuePair<MValue[], string>> values = new List<KeyValuePair<MValue[], string>>();

      dump(values, names, inputJson);

      // Sorting puts the pairs in subscript order, with a parent path before its children.
      values.Sort((a, b) => compareReference(a, b));

      if (inputJson is JObject && (inputJson[""] != null))
        resultW.WriteRoot(new MValue(((JValue)inputJson[""]).Value.ToString()));
      else
        // writing space as empty string make Cache to remember that root is equal "";
        resultW.WriteRoot(new MValue(" "));

      foreach (var item in values)
        resultW.WriteSubvalue(item.Key, item.Value);

      resultW.WriteEnd();

      return resultW.ToMsmString();
    }

    /// <summary>
    /// Example: pairs (["a"],"x"), (["l","1"],"p") and (["l","2"],"q") first build
    /// {"a":{"":"x"},"l":{"1":{"":"p"},"2":{"":"q"}}}, and optimizeJson turns that into
    /// {"a":"x","l":["p","q"]}.
    /// </summary>
    public static JObject MSubtree2json(MSQL.IMSubtreeReader msmReader)
    {
      JObject result = new JObject();
      if (!string.IsNullOrEmpty(msmReader.Root))
        result.Add(new JProperty("", msmReader.Root));

      foreach (KeyValuePair<string[], string> item in msmReader.Values)
      {
        JObject targetObject = result;
        foreach (string indexName in item.Key)
        {
          // An existing intermediate object is reused, so sibling paths share one branch.
          JObject subtree = targetObject[indexName] as JObject;
          if (subtree == null)
          {
            subtree = new JObject();
            targetObject.Add(new JProperty(indexName, subtree));
          }
          targetObject = subtree;
        }
        targetObject.Add(new JProperty("", item.Value));
      }

      optimizeJson(result);
      return result;
    }

    /// <summary>
    /// Returns true only when the property names are exactly "1", "2", ... in enumeration order;
    /// "0", "01" or a gap such as "1","3" keeps the object as it is.
    /// </summary>
    private static bool canConvertObjectToArray(JObject jObject)
    {
      bool hasIntegerKeys = true;
      int index = 0;
      foreach (JProperty x in jObject.Properties())
      {
        if ((++index).ToString() != x.Name)
        {
          hasIntegerKeys = false;
          break;
        }
      }

      if (hasIntegerKeys)
        // column has array of JSONs which has no inner structure, so JObject -> JArray and next call to optimize convert into JValue
        if (index == 0)
          // prazdne pole nemenime na nic
          hasIntegerKeys = false;

      return hasIntegerKeys;
    }

    /// <summary>
    /// Returns true only for an object with exactly one property whose name is empty, e.g.
    /// {"":"x"}.
    /// </summary>
    private static bool canConvertObjectToValue(JObject jObject)
    {
      bool canConvertObjectToValue = false;
      using (System.Collections.Generic.IEnumerator<JProperty> ie = jObject.Properties().GetEnumerator())
      {
        if (ie.MoveNext()) // prvni prvek
        {
          JProperty onlyProperty = ie.Current;
          if (!ie.MoveNext()) // jediny 
          {
            if (string.Empty.Equals(onlyProperty.Name))
              canConvertObjectToValue = true;
          }
        }
      }
      return canConvertObjectToValue;
    }

    /// <summary>
    /// Compares subscript paths element by element with MValue.CompareTo. When one path is a prefix
    /// of the other, the shorter one sorts first, e.g. ["a"] before ["a","b"]. Equal paths give 0.
    /// </summary>
    private static int compareReference(KeyValuePair<MValue[], string> a, KeyValuePair<MValue[], string> b)
    {
      int result = 0;
      using (IEnumerator<MValue> aKeySequence = ((IEnumerable<MValue>)a.Key).GetEnumerator(), bKeySequence = ((IEnumerable<MValue>)b.Key).GetEnumerator())
      {
        bool aKeySequence_moveNext, bKeySequence_moveNext;
        do
        {
          aKeySequence_moveNext = aKeySequence.MoveNext();
          bKeySequence_moveNext = bKeySequence.MoveNext();
          if (aKeySequence_moveNext & bKeySequence_moveNext)
          {
            MValue aKey = aKeySequence.Current;
            MValue bKey = bKeySequence.Current;
            result = aKey.CompareTo(bKey);
            if (result == 0)
              continue;
            else
              break;
          }
          else if (aKeySequence_moveNext /* & bKeySequence_moveNext == false */)
          {
            result = 1;
            break;
          }
          else if (bKeySequence_moveNext /* & aKeySequence_moveNext == false */)
          {
            result = -1;
            break;
          }
          else /* bKeySequence_moveNext & aKeySequence_moveNext == false */
            break;
        } while (aKeySequence_moveNext && bKeySequence_moveNext);
      }
      return result;
    }

    /// <summary>
    /// Depth-first walk that keeps the current subscript path on a stack. Array items get 1-based
    /// numeric subscripts and property names become string subscripts. Each non-null leaf emits its
    /// path, reversed into root-first order, with the value's ToString text; JSON nulls emit
    /// nothing. Example: {"l":["p"]} yields (["l",1],"p").
    /// </summary>
    private static void dump(IList<KeyValuePair<MValue[], string>> resultW, System.Collections.Generic.Stack<MValue> indexes, JToken jsonToken)
    {
      if (jsonToken is JArray)
      {
        JArray jsonArray = (JArray)jsonToken;
        for (int i = 0; i < jsonArray.Count; i++)
        {
          indexes.Push(new MValue((decimal)i + 1));
          JToken child = jsonArray[i];
          dump(resultW, indexes, child);
          indexes.Pop();
        }
      }
      else if (jsonToken is JObject)
        foreach (var child in jsonToken.Children())
          dump(resultW, indexes, child);
      else if (jsonToken is JProperty)
      {
        JProperty jsonObject = (JProperty)jsonToken;
        indexes.Push(new MValue(jsonObject.Name));
        foreach (var child in jsonToken.Children())
          dump(resultW, indexes, child);
        indexes.Pop();
      }
      else if (jsonToken is JValue)
      {
        JValue jsonValue = (JValue)jsonToken;
        if (jsonValue.Value != null)
        {
          var t = indexes.ToArray();
          System.Array.Reverse(t);
          resultW.Add(new KeyValuePair<MValue[], string>(t, jsonValue.Value.ToString()));
        }
      }
    }

    /// <summary>
    /// Works bottom-up: children are reduced first, so their results feed the checks on the parent.
    /// The list copy lets children be replaced while iterating. A node with no parent, such as the
    /// root, is never replaced.
    /// </summary>
    private static void optimizeJson(JContainer result)
    {
      foreach (JToken item in new List<JToken>(result.Children()))
      {
        if ((item is JObject) || (item is JArray))
          optimizeJson((JContainer)item);
        else if (item is JProperty)
          if ((((JProperty)item).Value is JObject) || (((JProperty)item).Value is JArray))
            optimizeJson((JContainer)((JProperty)item).Value);
      }

      if (result is JObject)
      {
        JObject jResult = (JObject)result;
        if (canConvertObjectToValue(jResult))
        {
          // replace converted node
          if (jResult.Parent != null)
            jResult.Replace(jResult[""]);
        }
        else if (canConvertObjectToArray(jResult))
        {
          // replace converted node
          if (jResult.Parent != null)
          {
            JArray jArrayResult = new JArray();
            foreach (JProperty i in jResult.Properties())
              jArrayResult.Add(i.Value);
            jResult.Replace(jArrayResult);
          }
        }
      }
    }

  }
}
