/*
 * Applies a batch of configuration parts to an XML configuration element in place. The location
 * string of each part decides whether it lands under the caller's user element, under that user's
 * machine element, or under the shared global element. User and machine elements are looked up by
 * the login info's AisUserId and CompName and created on demand, as are the global element and its
 * children. Scalar values become invariant strings written as attributes, and a null value removes
 * the attribute, while lists and whole elements replace the existing node. An out flag tells the
 * caller whether any global part changed.
 */
using System;
using System.Globalization;
using System.Xml;
using valvivex.lib.service;
using EbookingContract;

namespace EBookingServer
{
  public class ConfigSetter
  {


    /// <summary>
    /// Nastaví hodnoty na elementu konfigurace.
    /// </summary>
    /// <param name="confParts">Setavené části konfigurace</param>
    /// <param name="configElement">Element konfigurace, který se modifikuje</param>
    /// <param name="loginInfo">Info o přihlášeném klientovi</param>
    /// <returns>Element konfigurace</returns>
    public XmlElement SetConfigPart(ConfigPart[] confParts, XmlElement configElement, ILoginInfo loginInfo, out bool globalPartModified)
    {
      // User parts are keyed by the numeric user id as text, and machine parts additionally by the
      // client's computer name.
      var userId = loginInfo.AisUserId.ToString();
      var compName = loginInfo.CompName;

      globalPartModified = false;
      // The same element is modified and returned without copying, so the caller's document sees
      // every change.
      var resultConfig = configElement;
      foreach (var configPart in confParts)
      {
        // Computed for every part, though only the scalar cases use it; list and element cases
        // take the raw Value instead.
        var value = convertValueToString(configPart.Value);
        switch (configPart.ElementLocation)
        {
          case "user":
            setConfigUserString(configElement, userId, configPart.SubElement, configPart.ParameterName, value);
            break;

          case "user_Machine":
            setConfigUserMachineString(configElement, userId, compName, configPart.SubElement, configPart.ParameterName,
                                       value);
            break;

          case "user_SomeElementWithNoParameter_GuidLIst":
            SetConfigUserListInSomeElementWithNoParameter(configElement, userId, configPart.SubElement, configPart.ParameterName, configPart.Value as Guid[]);
            break;

          case "global_Element":
            SetConfigGlobalElement(configElement, configPart.SubElement, configPart.Value as XmlElement);
            // Every global case raises the flag and no user case does, so the flag tells whether
            // shared settings were touched.
            globalPartModified = true;
            break;

          case "global_SubElement_ElementWithStringArray":
            SetConfigGlobalStringArray(configElement, configPart.SubElement, configPart.ParameterName,
                                       configPart.Value as string[]);
            globalPartModified = true;
            break;

          case "global_SubElement_ElementWithGuidList":
            SetConfigGlobalGuidArray(configElement, configPart.SubElement, configPart.ParameterName, configPart.Value as Guid[]);
            globalPartModified = true;
            break;

          case "global":
            SetConfigGlobalString(configElement, configPart.SubElement, configPart.ParameterName, value);
            globalPartModified = true;
            break;

          case "global_Template":
            SetConfigGlobalTemplateElement(configElement, configPart.SubElement, configPart.Value as XmlElement);
            globalPartModified = true;
            break;

          case "user_SomeElementWithNoParameter_StringList":
            SetConfigUserListOfStrings_InSomeElementWithNoParameter(configElement, userId, configPart.SubElement, configPart.ParameterName, configPart.Value as string[]);
            break;

          // An unknown location throws after the earlier parts have already been applied to the
          // element.
          default:
            throw new NotImplementedException();
        }
      }

      return resultConfig;
    }

    /// <summary>
    /// Expects subElement as two slash-separated names, the list first and then the item. For
    /// example, "cals/cal" with paramName "id" and two Guids yields a cals element under the user
    /// element holding two cal elements, each with an id attribute.
    /// </summary>
    public void SetConfigUserListInSomeElementWithNoParameter(XmlElement element, string user, string subElement, string paramName, Guid[] value)
    {
      var doc = element.OwnerDocument;
      var listElement = doc.CreateElement(subElement.Split('/')[0]);
      foreach (var id in value)
      {
        var ele = doc.CreateElement(subElement.Split('/')[1]);
        ele.SetAttribute(paramName, id.ToString());
        listElement.AppendChild(ele);
      }

      var userElement = GetConfigUserElement(element, user);
      XmlElement exists;
      // Removes every existing list of that name, not just the first, so the user element ends up
      // with exactly one.
      while ((exists = userElement[subElement.Split('/')[0]]) != null)
      {
        userElement.RemoveChild(exists);
      }

      userElement.AppendChild(listElement);
    }

    /// <summary>
    /// Works like the Guid variant, but the strings are written as attribute values unchanged.
    /// </summary>
    public void SetConfigUserListOfStrings_InSomeElementWithNoParameter(XmlElement element, string user, string subElement, string paramName, string[] value)
    {
      var doc = element.OwnerDocument;
      var listElement = doc.CreateElement(subElement.Split('/')[0]);
      foreach (var id in value)
      {
        var ele = doc.CreateElement(subElement.Split('/')[1]);
        ele.SetAttribute(paramName, id);
        listElement.AppendChild(ele);
      }

      var userElement = GetConfigUserElement(element, user);
      XmlElement exists;
      while ((exists = userElement[subElement.Split('/')[0]]) != null)
      {
        userElement.RemoveChild(exists);
      }

      userElement.AppendChild(listElement);
    }

    /// <summary>
    /// Returns null for null, so the setters remove the attribute. A DateTime uses the sortable "s"
    /// pattern. A TimeSpan keeps only days, hours and minutes, so 1 day 2 h 5 min gives "1.02:05"
    /// and 2 h 5 min gives "02:05". Anything else goes through the invariant culture, so 1.5
    /// becomes "1.5".
    /// </summary>
    private string convertValueToString(object value)
    {
      string result = null;
      if (value != null)
      {
        if (value is DateTime)
        {
          result = ((DateTime)value).ToString("s");
        }
        else if (value is TimeSpan)
        {
          if (((TimeSpan)value).Days > 0)
            result = ((TimeSpan)value).ToString(@"d\.hh\:mm", CultureInfo.InvariantCulture);
          else
            result = ((TimeSpan)value).ToString(@"hh\:mm", CultureInfo.InvariantCulture);
        }
        else
        {
          result = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }
      }
      return result;
    }
   
    /// <summary>
    /// Vrací vnitřní element pro globální element, pokud neexistuje, vytváří jej
    /// </summary>
    /// <param name="element">Konfigurace</param>
    /// <param name="globalElemChildName">Jméno vnitřního elementu</param>
    /// <returns>Vnitřní element konfigurace</returns>
    private XmlElement GetConfigGlobalChildElement(XmlElement element, string globalElemChildName)
    {
      // Only the first global element is searched, and the child path is relative to the
      // configuration element.
      var globalChild = element.SelectSingleNode("global/" + globalElemChildName) as XmlElement;

      if (globalChild == null)
      {
        var global = element.SelectSingleNode("global") as XmlElement;
        if (global == null)
        {
          global = element.OwnerDocument.CreateElement("global");
        }

        globalChild = element.OwnerDocument.CreateElement(globalElemChildName);

        global.AppendChild(globalChild);
        // When global already exists, this re-append moves it to the end of the configuration
        // element rather than duplicating it.
        element.AppendChild(global);
      }

      return globalChild;
    }

    /// <summary>
    /// Vrací element uživatele, pokud neexistuje, vytváří jej
    /// </summary>
    private XmlElement GetConfigUserElement(XmlElement element, string aisUserId)
    {
      // The id is placed inside double quotes in the XPath, and only direct user children are
      // matched.
      var xPath = string.Format("user[@id=\"{0}\"]", aisUserId);
      var userElement = element.SelectSingleNode(xPath) as XmlElement;

      if (userElement == null)
      {
        var user = element.OwnerDocument.CreateElement("user");
        user.SetAttribute("id", aisUserId);

        userElement = (XmlElement)element.AppendChild(user);
      }

      return userElement;
    }

    /// <summary>
    /// Vrací element počítače, pokud neexistuje, vytváří jej
    /// </summary>
    private XmlElement GetConfigUserMachineElement(XmlElement element, string aisUserId, string computerName)
    {
      var userElement = GetConfigUserElement(element, aisUserId);

      XmlElement machineElement = null;
      foreach (XmlElement candidate in userElement.SelectNodes("machine"))
      {
        var nameAttribute = candidate.GetAttributeNode("name");
        // A null computer name matches a machine whose name attribute is empty.
        if (nameAttribute != null && nameAttribute.Value == (computerName ?? string.Empty))
        {
          machineElement = candidate;
          break;
        }
      }

      if (machineElement == null)
      {
        var machine = userElement.OwnerDocument.CreateElement("machine");
        machine.SetAttribute("name", computerName);

        machineElement = (XmlElement)userElement.AppendChild(machine);
      }

      return machineElement;
    }

    private void SetConfigGlobalElement(XmlElement configElement, string p, XmlElement xmlElementNew)
    {
      // The name of the new element, not the p argument, selects the child to replace. A missing
      // child is created first, so the removal below always has a node.
      XmlElement exists = GetConfigGlobalChildElement(configElement, xmlElementNew.Name);
      XmlNode parent = configElement.SelectSingleNode("global");
      parent.RemoveChild(exists);
      // ImportNode makes a deep copy owned by this document, so an element from another document
      // can be appended; the replacement ends up last among global's children.
      parent.AppendChild(parent.OwnerDocument.ImportNode(xmlElementNew, true));
    }

    private void SetConfigGlobalString(XmlElement element, string subElementName, string param, string value)
    {
      // Uses the same find-or-create logic as GetConfigGlobalChildElement, including moving an
      // existing global element to the end.
      var subElement = element.SelectSingleNode("global/" + subElementName) as XmlElement;
      if (subElement == null)
      {
        var globalElem = element.SelectSingleNode("global") as XmlElement;
        
          if (globalElem == null)
          {
            globalElem = element.OwnerDocument.CreateElement("global");
          }
          subElement = element.OwnerDocument.CreateElement(subElementName);

          globalElem.AppendChild(subElement);
          element.AppendChild(globalElem);
      }
     
      if (value != null)
      {
        subElement.SetAttribute(param, value);
      }
      else
      {
        subElement.RemoveAttribute(param);
      }
    }

    /// <summary>
    /// The path holds three names: the global child, the list and the item. For example, "a/b/c"
    /// with values x and y replaces global/a/b with a new b holding two c elements whose
    /// parameterName attribute is x and y.
    /// </summary>
    private void SetConfigGlobalStringArray(XmlElement configElement, string path, string parameterName, string[] value)
    {
      var element = GetConfigGlobalChildElement(configElement, path.Split('/')[0]);

      var elementList = configElement.OwnerDocument.CreateElement(path.Split('/')[1]);

      foreach (var item in value)
      {
        var ele = configElement.OwnerDocument.CreateElement(path.Split('/')[2]);
        ele.SetAttribute(parameterName, item);
        elementList.AppendChild(ele);
      }

      // Only the first existing list is removed before the new one is appended.
      var exists = element.SelectSingleNode(path.Split('/')[1]);
      if (exists != null)
      {
        element.RemoveChild(exists);
      }
      element.AppendChild(elementList);
    }

    /// <summary>
    /// Guid version of SetConfigGlobalStringArray; each Guid is written in its default string form.
    /// </summary>
    private void SetConfigGlobalGuidArray(XmlElement configElement, string path, string parameterName, Guid[] value)
    {
      var element = GetConfigGlobalChildElement(configElement, path.Split('/')[0]);

      var elementList = configElement.OwnerDocument.CreateElement(path.Split('/')[1]);

      foreach (var item in value)
      {
        var ele = configElement.OwnerDocument.CreateElement(path.Split('/')[2]);
        ele.SetAttribute(parameterName, item.ToString());
        elementList.AppendChild(ele);
      }

      var exists = element.SelectSingleNode(path.Split('/')[1]);
      if (exists != null)
      {
        element.RemoveChild(exists);
      }
      element.AppendChild(elementList);
    }

    /// <summary>
    /// Replaces the template whose id attribute equals the new one's, or adds it if none matches.
    /// With a null element nothing changes beyond creating the container. Every existing template
    /// must carry an id attribute, and if several match, the last one found is removed.
    /// </summary>
    private void SetConfigGlobalTemplateElement(XmlElement configElement, string subElement, XmlElement valueElement)
    {
      var elem = GetConfigGlobalChildElement(configElement, subElement);

      XmlElement oldValue = null;
      if (valueElement != null)
      {
        foreach (XmlElement child in elem.SelectNodes("template"))
        {
          if (child.Attributes["id"].Value == valueElement.Attributes["id"].Value)
          {
            oldValue = child;
          }
        }
      }

      if (oldValue != null)
      {
        elem.RemoveChild(oldValue);
      }
      if (valueElement != null)
      {
        elem.AppendChild(elem.OwnerDocument.ImportNode(valueElement, true));
      }
    }

    /// <summary>
    /// Finds or creates the user, machine and sub-element in that order, then sets the attribute,
    /// or removes it when value is null.
    /// </summary>
    private void setConfigUserMachineString(XmlElement configElement, string userId, string machine, string subElementName, string param, string value)
    {
      var machineElement = GetConfigUserMachineElement(configElement, userId, machine);

      XmlElement subElement = machineElement.SelectSingleNode(subElementName) as XmlElement;

      if (subElement == null)
      {
        var newElement = machineElement.OwnerDocument.CreateElement(subElementName);
        subElement = (XmlElement)machineElement.AppendChild(newElement);
      }

      if (value != null)
      {
        subElement.SetAttribute(param, value);
      }
      else
      {
        subElement.RemoveAttribute(param);
      }
    }

    /// <summary>
    /// User-level counterpart of setConfigUserMachineString, where the sub-element is a direct
    /// child of the user element.
    /// </summary>
    private void setConfigUserString(XmlElement configElement, string userId, string subElementName, string param, string value)
    {
      var userElement = GetConfigUserElement(configElement, userId);

      XmlElement subElement = userElement.SelectSingleNode(subElementName) as XmlElement;

      if (subElement == null)
      {
        var newElement = userElement.OwnerDocument.CreateElement(subElementName);
        subElement = (XmlElement)userElement.AppendChild(newElement);
      }

      if (value != null)
      {
        subElement.SetAttribute(param, value);
      }
      else
      {
        subElement.RemoveAttribute(param);
      }
    }
  }
}
