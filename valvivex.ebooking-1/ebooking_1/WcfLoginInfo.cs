/*
 * Supplies the caller's identity for the current WCF request by reading HTTP request headers. Each
 * property fetches the "httpRequest" message property from OperationContext.Current, takes one
 * named header and URL-decodes it. Nothing is cached: every read goes back to the current context,
 * and outside a request thread all headers read as null. AisUrl passes through AisUrlNormalizer.
 * AisDbId falls back to the lookup service given to the constructor when the URI header yields no
 * id.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.ServiceModel.Channels;
using valvivex.lib.service;

namespace valvivex.ebooking_1
{
	class WcfLoginInfo : ILoginInfoServerSide2
	{
		/// <summary>
		/// May be null, in which case AisDbId never falls back and returns Guid.Empty when the
		/// header gives nothing.
		/// </summary>
		private EBookingServer.IAisDbIdLookupService lookupAisId;

		public WcfLoginInfo(EBookingServer.IAisDbIdLookupService lookupAisId)
		{
			this.lookupAisId = lookupAisId;
		}

		#region ILoginInfoSide Members

		/// <summary>
		/// Ziska AisType z hlavicky zpravy
		/// </summary>
		public string AisType
		{
			get { return extractMessageHeaderValue("X-VALVIVEX-AISTYPE"); }
		}

		/// <summary>
		/// Ziska aisUrl z hlavicky zpravy
		/// </summary>
		public string AisUrl
		{
			get { string aisUrl = null;
			aisUrl = extractMessageHeaderValue("X-VALVIVEX-AISURL");
			// Normalization depends on AisType, so this read also fetches the AISTYPE header.
			aisUrl = valvivex.servercore.AisUrlNormalizer.NormalizeAisUrl(this.AisType, aisUrl);
			return aisUrl; }
		}

		/// <summary>
		/// Ziska clientId z hlavicky zpravy
		/// </summary>
		public string ClientId
		{
			get { return extractMessageHeaderValue("X-VALVIVEX-CLIENTID"); }
		}

		/// <summary>
		/// Ziska verzi klienta z hlavicky zpravy
		/// </summary>
		public string ClientVer
		{
			get { return extractMessageHeaderValue("X-VALVIVEX-CLIENTVER"); }
		}

		/// <summary>
		/// Ziska identifikator uzivatele (pro autentizaci uzivatele) z hlavicky zpravy
		/// </summary>
		public string AisAuthUserId { get { return extractMessageHeaderValue("X-VALVIVEX-AUTHUSERID"); } }

		/// <summary>
		/// Ziska identifikatr uzivatele v systemech VALVIVEX (mel by byt jednotny celosystemove)
		/// </summary>
		public int AisUserId
		{
			get
			{
				int userId;
				string aisUserIdStr = null;

				aisUserIdStr = extractMessageHeaderValue("X-VALVIVEX-USERID");
				if (string.IsNullOrWhiteSpace(aisUserIdStr))
				{
					userId = -1;
				}
				else
				{
					// Only the text before the first '@' is parsed: "42@dom" gives 42 and "@42"
					// gives 42 because empty entries are dropped. "abc@dom", a missing header, or
					// "2147483648" (int overflow) all give -1.
					string[] strs = aisUserIdStr.Split(new char[] { '@' }, StringSplitOptions.RemoveEmptyEntries);
					// Length 0 happens when the header holds only '@' characters, e.g. "@@".
					if (strs.Length == 0 || string.IsNullOrWhiteSpace(strs[0]))
					{
						userId = -1;
					}
					else
					{
						if (!int.TryParse(strs[0], out userId))
						{
							userId = -1;
						}
					}
				}

				return userId;
			}
		}

		public Guid AisDbId
		{
			get
			{
				var extracted = extractDBID();
				// The lookup runs only when the URI header gave no id. A lookup returning null
				// leaves Guid.Empty.
				if (Guid.Empty.Equals(extracted) && lookupAisId != null)
				{
					var dbId = lookupAisId.LookupAisId(AisType, AisUrl);
					if (dbId.HasValue)
					{
						extracted = dbId.Value;
					}
				}
				return extracted;
			}
		}

		public string ConnectionId
		{
			get
			{
				string conId = extractMessageHeaderValue("X-VALVIVEX-CON");
				if (string.IsNullOrWhiteSpace(conId))
				{
					// A missing header yields a fresh 32-hex-digit GUID on every read, so two
					// reads in the same request return different ids.
					conId = Guid.NewGuid().ToString("N");
				}
				return conId;
			}
		}


		#endregion INoBaseInfo Members

		public string CompName
		{
			get { return extractMessageHeaderValue("X-VALVIVEX-COMPNAME"); }
		}

		public string SOAPAction
		{
			get { return extractMessageHeaderValue("SOAPAction"); }
		}

		public string G2ExtendedInfo
		{
			get { return extractMessageHeaderValue("X-VALVIVEX-G2EXTENDEDINFO"); }
		}

		public override string ToString()
		{
			// Reading AisDbId here can call the lookup service and can throw ArgumentException
			// when the URI header is malformed.
			return $"$WcfLoginInfo:{AisDbId}|{AisUserId}|{ClientId}|{CompName}|{G2ExtendedInfo}";
		}

		private Guid extractDBID()
		{
			Guid extractedDBId = Guid.Empty;
			if (OperationContext.Current != null)
			{
				object propHolder;
				if (OperationContext.Current.IncomingMessageProperties.TryGetValue("httpRequest", out propHolder))
				{
					// Unlike the other headers, this one is not URL-decoded.
					string dbIdStr = ((HttpRequestMessageProperty)propHolder).Headers["X-VALVIVEX-URI"];
					if (!string.IsNullOrWhiteSpace(dbIdStr))
					{
						// "/a/<guid>/x" splits into "", "a", "<guid>", "x", so the id is part 2.
						// If part 2 is not a GUID an exception is thrown. Values such as "/b/xyz"
						// or "a/<guid>" without the leading slash return Guid.Empty.
						var uriParts = dbIdStr.Split('/');
						if (uriParts.Length > 2 && "a".Equals(uriParts[1]) && !Guid.TryParse(uriParts[2], out extractedDBId))
						{
							throw new ArgumentException("X-VALVIVEX-URI má neočekávaný formát");
						}
					}
				}
			}
			return extractedDBId;
		}

		private string extractMessageHeaderValue(string key)
		{
			string theValue = null;

			if (OperationContext.Current != null)
			{
				object propHolder;
				if (OperationContext.Current.IncomingMessageProperties.TryGetValue("httpRequest", out propHolder))
				{
					theValue = ((HttpRequestMessageProperty)propHolder).Headers[key];
				}
			}
			if (!string.IsNullOrWhiteSpace(theValue))
			{
				try
				{
					// "a%20b" becomes "a b". If decoding throws, the raw header text is returned
					// after the error is traced. Whitespace-only values are returned undecoded.
					theValue = Uri.UnescapeDataString(theValue);
				}
				catch (Exception ex)
				{
                    Trace.WriteLine(ex.ToString());
				}
			}

			return theValue;

		} // konec metody extractMessageHeaderValue
	} // konec class WcfLoginInfo
} // konec namespace
