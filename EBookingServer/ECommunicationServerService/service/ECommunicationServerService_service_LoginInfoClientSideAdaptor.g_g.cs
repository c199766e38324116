/*
 * Presents a server-side login info through the client-side login interfaces. User, client,
 * computer and AIS details are forwarded to the wrapped object, and the database id is reported as
 * empty. Server version and service instance id are stored as given by the caller.
 */
using System;
using valvivex.lib.service;
namespace ECommunicationServerService.service
{
  internal class LoginInfoClientSideAdaptor : valvivex.lib.service.ILoginInfoClientSide, valvivex.lib.service.ILoginInfo, valvivex.lib.service.ILoginInfoGlobal
  {
    private valvivex.lib.service.ILoginInfoServerSide2 inner;
    private string serverVersion;
    private string serviceInstanceID;

    public LoginInfoClientSideAdaptor(valvivex.lib.service.ILoginInfoServerSide2 loginInfo, string serverVersion, string serviceInstanceID)
    {
      this.inner = loginInfo;
      this.serverVersion = serverVersion;
      this.serviceInstanceID = serviceInstanceID;
    }

    /// <summary>
    /// Leaves server version and service instance id null until their setters are called.
    /// </summary>
    public LoginInfoClientSideAdaptor(valvivex.lib.service.ILoginInfoServerSide2 loginInfo)
      : this(loginInfo, null, null)
    { }

    public string AisAuthUserId
    {
      // The cast picks the ILoginInfo member explicitly, which also reaches explicitly implemented
      // interface members of the wrapped object.
      get { return (this.inner as ILoginInfo).AisAuthUserId; }
    }

    public Guid AisDbId
    {
      // Always returns Guid.Empty; the wrapped object's database id is not passed through.
      get { return Guid.Empty; }
    }

    public string AisType
    {
      get { return inner.AisType; }
    }

    public string AisUrl
    {
      get { return inner.AisUrl; }
    }

    public int AisUserId
    {
      get { return (this.inner as ILoginInfo).AisUserId; }
    }

    public string ClientId
    {
      get { return (this.inner as ILoginInfo).ClientId; }
    }

    public string ClientVer
    {
      get { return (this.inner as ILoginInfoServerSide).ClientVer; }
    }

    public string CompName
    {
      get { return (this.inner as ILoginInfo).CompName; }
    }

    public string G2ExtendedInfo
    {
      get { return (this.inner as ILoginInfo).G2ExtendedInfo; }
    }

    public System.IObservable<int> LoginAisUserId
    {
      get { throw new NotImplementedException(); }
    }

    public System.IObservable<int> LogoutAisUserId
    {
      get { throw new NotImplementedException(); }
    }

    public string ServerVersion
    {
      set { this.serverVersion = value; }
    }

    public string ServiceInstanceID
    {
      set { this.serviceInstanceID = value; }
    }
  }
}
