/*
 * Windows Forms wrapper (AxHost) of the card's ActiveX control: it creates the control by the
 * CLSID of UserCpuCardClass, forwards each method to the control's _DUserCpuCard and connects
 * the event sink through a connection point cookie.
 */
namespace AxUSERCPUCARDLib
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// The CLSID in this attribute and the GUID string passed to the base constructor name the same
    /// COM class, so the two must be changed together.
    /// </summary>
    [AxHost.Clsid("{16f2448e-8c16-11d1-9a11-0080c8e1561f}")]
    public class AxUserCpuCard : AxHost
    {
        /// <summary>
        /// Set only by AttachInterfaces. It stays null until the control is running, or if the cast
        /// to _DUserCpuCard failed, and every wrapper method reaches it through Ocx.
        /// </summary>
        private USERCPUCARDLib._DUserCpuCard ocx;

        /// <summary>
        /// Passed to the connection point as the event sink; created in CreateSink.
        /// </summary>
        private AxUserCpuCardEventMulticaster eventMulticaster;

        /// <summary>
        /// Handle of the event connection made in CreateSink, which DetachSink needs in order to
        /// disconnect.
        /// </summary>
        private AxHost.ConnectionPointCookie cookie;

        public AxUserCpuCard() : base("16f2448e-8c16-11d1-9a11-0080c8e1561f")
        {
        }

        /// <summary>
        /// The attached control; throws while none is attached.
        /// </summary>
        private USERCPUCARDLib._DUserCpuCard Ocx(string methodName)
        {
            // A null ocx means AttachInterfaces has not run or its cast failed, so any wrapper
            // call at that point throws InvalidActiveXStateException naming the method.
            if (this.ocx == null)
            {
                throw new InvalidActiveXStateException(methodName, AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx;
        }

        /// <summary>
        /// Every wrapper below follows one pattern: fetch the control through Ocx, which throws if
        /// none is attached, and forward the call with its arguments unchanged. Nothing is returned
        /// to the caller.
        /// </summary>
        public virtual void InitCpuCard()
        {
            Ocx("InitCpuCard").InitCpuCard();
        }

        public virtual void CloseCpuCard()
        {
            Ocx("CloseCpuCard").CloseCpuCard();
        }

        public virtual void changePasswd()
        {
            Ocx("changePasswd").changePasswd();
        }

        public virtual void getUserCertID()
        {
            Ocx("getUserCertID").getUserCertID();
        }

        public virtual void getItemUserInfo()
        {
            Ocx("getItemUserInfo").getItemUserInfo();
        }

        public virtual void getServerCert()
        {
            Ocx("getServerCert").getServerCert();
        }

        public virtual void GetOcxVersion()
        {
            Ocx("GetOcxVersion").GetOcxVersion();
        }

        public virtual void verifyPassWD()
        {
            Ocx("verifyPassWD").verifyPassWD();
        }

        public virtual void identifyFirstStep()
        {
            Ocx("identifyFirstStep").identifyFirstStep();
        }

        public virtual void identifyThirdStep()
        {
            Ocx("identifyThirdStep").identifyThirdStep();
        }

        public virtual void DeclareData()
        {
            Ocx("DeclareData").DeclareData();
        }

        public virtual void DeclareDataNoHash()
        {
            Ocx("DeclareDataNoHash").DeclareDataNoHash();
        }

        public virtual void DataVerifyFirststep()
        {
            Ocx("DataVerifyFirststep").DataVerifyFirststep();
        }

        public virtual void DataVerifySecondstep()
        {
            Ocx("DataVerifySecondstep").DataVerifySecondstep();
        }

        public virtual void DataVerifyNoHash()
        {
            Ocx("DataVerifyNoHash").DataVerifyNoHash();
        }

        public virtual void DataVerifyNoHash1()
        {
            Ocx("DataVerifyNoHash1").DataVerifyNoHash1();
        }

        public virtual void PortEncrypt()
        {
            Ocx("PortEncrypt").PortEncrypt();
        }

        public virtual void PortDecrypt()
        {
            Ocx("PortDecrypt").PortDecrypt();
        }

        public virtual void RSAEncrypt()
        {
            Ocx("RSAEncrypt").RSAEncrypt();
        }

        public virtual void RSADecrypt()
        {
            Ocx("RSADecrypt").RSADecrypt();
        }

        public virtual void GetCardAttachInfo()
        {
            Ocx("GetCardAttachInfo").GetCardAttachInfo();
        }

        public virtual void GetRAType()
        {
            Ocx("GetRAType").GetRAType();
        }

        /// <summary>
        /// lReader here and lFlag in SymDecrypt and SymEncrypt are passed on with no range check.
        /// </summary>
        public virtual void GetICCInfo(int lReader)
        {
            Ocx("GetICCInfo").GetICCInfo(lReader);
        }

        public virtual void SymDecrypt(int lFlag)
        {
            Ocx("SymDecrypt").SymDecrypt(lFlag);
        }

        public virtual void SymEncrypt(int lFlag)
        {
            Ocx("SymEncrypt").SymEncrypt(lFlag);
        }

        public virtual void AboutBox()
        {
            Ocx("AboutBox").AboutBox();
        }

        /// <summary>
        /// Relies on ocx having been set by AttachInterfaces. Any failure while creating the
        /// multicaster or connecting it is swallowed, which leaves events unconnected while the
        /// host keeps working.
        /// </summary>
        protected override void CreateSink()
        {
            try
            {
                this.eventMulticaster = new AxUserCpuCardEventMulticaster(this);
                // Connects the multicaster to the control's _DUserCpuCardEvents connection point;
                // the cookie returned is what DetachSink disconnects.
                this.cookie = new AxHost.ConnectionPointCookie(this.ocx, this.eventMulticaster, typeof(USERCPUCARDLib._DUserCpuCardEvents));
            }
            catch (Exception)
            {
            }
        }

        protected override void DetachSink()
        {
            try
            {
                // If CreateSink failed, cookie is null. The resulting exception is swallowed here,
                // as is any failure of Disconnect itself.
                this.cookie.Disconnect();
            }
            catch (Exception)
            {
            }
        }

        protected override void AttachInterfaces()
        {
            try
            {
                // A failed cast is swallowed and leaves ocx null, so later wrapper calls fail
                // through Ocx rather than here.
                this.ocx = (USERCPUCARDLib._DUserCpuCard)this.GetOcx();
            }
            catch (Exception)
            {
            }
        }
    }
}
