// The GUS BIR service reference: the client of the registry's contract, in the form a WSDL
// generator gives, with only the members GusBirSoapClient calls.
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;

namespace GusBir
{
    /// <summary>
    /// These are the search parameters, serialised in the DataContract namespace rather than the
    /// service namespace.
    /// </summary>
    [DataContract(Name = "ParametryWyszukiwania", Namespace = "http://CIS/BIR/PUBL/2014/07/DataContract")]
    public class ParametryWyszukiwania
    {
        /// <summary>
        /// EmitDefaultValue false leaves out the Nip element when it is null, so a search without a
        /// NIP sends an empty parameters element.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string Nip { get; set; }
    }

    /// <summary>
    /// ConfigurationName is the key WCF uses to find endpoint configuration; this client gets its
    /// binding and address in its constructor instead.
    /// </summary>
    [ServiceContract(Namespace = "http://CIS/BIR/PUBL/2014/07", ConfigurationName = "GusBir.IUslugaBIRzewnPubl")]
    public interface IUslugaBIRzewnPubl
    {
        /// <summary>
        /// Action is sent as the WS-Addressing Action header and identifies the operation to the
        /// server.
        /// </summary>
        [OperationContract(Action = "http://CIS/BIR/PUBL/2014/07/IUslugaBIRzewnPubl/Zaloguj", ReplyAction = "http://CIS/BIR/PUBL/2014/07/IUslugaBIRzewnPubl/ZalogujResponse")]
        Task<ZalogujResponse> ZalogujAsync(ZalogujRequest request);

        [OperationContract(Action = "http://CIS/BIR/PUBL/2014/07/IUslugaBIRzewnPubl/DaneSzukajPodmioty", ReplyAction = "http://CIS/BIR/PUBL/2014/07/IUslugaBIRzewnPubl/DaneSzukajPodmiotyResponse")]
        Task<DaneSzukajPodmiotyResponse> DaneSzukajPodmiotyAsync(DaneSzukajPodmiotyRequest request);
    }

    /// <summary>
    /// IsWrapped makes the message body a single Zaloguj element that holds pKluczUzytkownika.
    /// </summary>
    [MessageContract(WrapperName = "Zaloguj", WrapperNamespace = "http://CIS/BIR/PUBL/2014/07", IsWrapped = true)]
    public class ZalogujRequest
    {
        [MessageBodyMember(Namespace = "http://CIS/BIR/PUBL/2014/07", Order = 0)]
        public string pKluczUzytkownika;
    }

    [MessageContract(WrapperName = "ZalogujResponse", WrapperNamespace = "http://CIS/BIR/PUBL/2014/07", IsWrapped = true)]
    public class ZalogujResponse
    {
        [MessageBodyMember(Namespace = "http://CIS/BIR/PUBL/2014/07", Order = 0)]
        public string ZalogujResult;
    }

    /// <summary>
    /// The search request wraps the parameters object in a DaneSzukajPodmioty element.
    /// </summary>
    [MessageContract(WrapperName = "DaneSzukajPodmioty", WrapperNamespace = "http://CIS/BIR/PUBL/2014/07", IsWrapped = true)]
    public class DaneSzukajPodmiotyRequest
    {
        [MessageBodyMember(Namespace = "http://CIS/BIR/PUBL/2014/07", Order = 0)]
        public ParametryWyszukiwania pParametryWyszukiwania;
    }

    [MessageContract(WrapperName = "DaneSzukajPodmiotyResponse", WrapperNamespace = "http://CIS/BIR/PUBL/2014/07", IsWrapped = true)]
    public class DaneSzukajPodmiotyResponse
    {
        /// <summary>
        /// The search reply is a string that holds XML, which the caller parses itself rather than
        /// WCF.
        /// </summary>
        [MessageBodyMember(Namespace = "http://CIS/BIR/PUBL/2014/07", Order = 0)]
        public string DaneSzukajPodmiotyResult;
    }

    /// <summary>
    /// Each operation is implemented explicitly for the interface and forwards its request message
    /// to the channel. The public overloads take plain arguments and wrap them in the matching
    /// request.
    /// </summary>
    public class UslugaBIRzewnPublClient : ClientBase<IUslugaBIRzewnPubl>, IUslugaBIRzewnPubl
    {
        public UslugaBIRzewnPublClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        Task<ZalogujResponse> IUslugaBIRzewnPubl.ZalogujAsync(ZalogujRequest request) => Channel.ZalogujAsync(request);

        /// <summary>
        /// The cast to the interface is needed because the member that takes a request message is
        /// only reachable through the interface.
        /// </summary>
        public Task<ZalogujResponse> ZalogujAsync(string pKluczUzytkownika) =>
            ((IUslugaBIRzewnPubl)this).ZalogujAsync(new ZalogujRequest { pKluczUzytkownika = pKluczUzytkownika });

        Task<DaneSzukajPodmiotyResponse> IUslugaBIRzewnPubl.DaneSzukajPodmiotyAsync(DaneSzukajPodmiotyRequest request) => Channel.DaneSzukajPodmiotyAsync(request);

        /// <summary>
        /// Wraps the search parameters in a request message, just as ZalogujAsync wraps the key.
        /// </summary>
        public Task<DaneSzukajPodmiotyResponse> DaneSzukajPodmiotyAsync(ParametryWyszukiwania pParametryWyszukiwania) =>
            ((IUslugaBIRzewnPubl)this).DaneSzukajPodmiotyAsync(new DaneSzukajPodmiotyRequest { pParametryWyszukiwania = pParametryWyszukiwania });
    }
}
