using ebooking.web.services.aisDat1;
using System;
using System.Globalization;
using System.Xml;

namespace EBooking.EServices {
	/// <summary>
	/// Báze pro vytvoření Error konstuktu v QS
	/// </summary>
  public class EsError {
    public readonly errorObject ErrObject;
    public readonly string FuncName;
    /// <summary>
    /// Výsledek operace.
    /// </summary>
    public readonly int ResOperation;
    /// <summary>
    /// informace k chybě (viz tag relatedAppInfo)
    /// </summary>
    public string RelatedAppInfo;
    /// <summary>
    /// Konstruktor chyby.
    /// </summary>
    /// <param name="resOperation">Výsledek operace.</param>
    /// <param name="funcName">Název funkce.</param>
    /// <param name="errObject">Informace o chybě (prvek nastaven pomocí toXmlElement())</param>
    public EsError(int resOperation, string funcName, errorObject errObject) {
      ResOperation = resOperation;
      FuncName = funcName;
      ErrObject = errObject;
    }

    /// <summary>
    /// Text chyby.<br />
    /// "EsError:" + FuncName + ":" + ResOperation + ":" + ErrObject.errorCode + ";" + ErrObject.errorDetails + ";" + ErrObject.errorMessage
    /// </summary>
    /// <returns></returns>
    public override string ToString() {
      return string.Format("EsError:{0}:{1}:{2}", FuncName, ResOperation, ErrObject == null ? "" : string.Format("{0};{1};{2}",ErrObject.errorCode, ErrObject.errorDetails, ErrObject.errorMessage));
    }
    /// <summary>
    /// Vytvoří XML prvek esError s informacemi o chybě a časovým razítkem.
    /// </summary>
    /// <param name="doc"></param>
    /// <returns></returns>
    public XmlElement ToXmlElement(XmlDocument doc) {
      var error = doc.CreateElement("esError");

      error.AppendChild(CreateStringElement(doc, "ErrorCode", ErrObject == null ? "" : ErrObject.errorCode.ToString(CultureInfo.InvariantCulture)));
      error.AppendChild(CreateStringElement(doc, "Description", ErrObject == null ? "" : ErrObject.errorDetails));
      error.AppendChild(CreateStringElement(doc, "ErrorMessage", ErrObject == null ? "" : ErrObject.errorMessage));
      error.AppendChild(CreateStringElement(doc, "Function", FuncName));
      error.AppendChild(CreateStringElement(doc, "Timestamp", DateTime.Now.ToString("o")));
      if (this != null && RelatedAppInfo != null) {
        error.AppendChild(CreateStringElement(doc, "RelatedAppInfo", RelatedAppInfo));
      }
      return error;
    }
    /// <summary>
    /// Obalí zadaný řetězec do XML tagu.
    /// </summary>
    /// <param name="doc">XML document (usnadňuje zápis)</param>
    /// <param name="elementName">Název tagu</param>
    /// <param name="elementValue">Obalený text (v XML tagu)</param>
    /// <returns></returns>
    static XmlElement CreateStringElement(XmlDocument doc, string elementName, string elementValue) {
      var element = doc.CreateElement(elementName);
      element.InnerText = elementValue;
      return element;
    }
  }
}
