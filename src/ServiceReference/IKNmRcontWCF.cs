using System;
using System.CodeDom.Compiler;
using System.ServiceModel;

namespace KNmRcontBD.ServiceReference
{
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKNmRcontWCF", SessionMode = SessionMode.Required)]
    public interface IKNmRcontWCF
    {
        [OperationContractAttribute(Action = "http://kactus/IKNmRcontWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKNmRcontWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(object[]))]
        Object AS_ApplyUpdates(string ProviderName, Object Delta, int MaxErrors, out int ErrorCount, ref Object OwnerData);

        [OperationContractAttribute(Action = "http://kactus/IKNmRcontWCF/AS_GetRecords", ReplyAction = "http://kactus/IKNmRcontWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(object[]))]
        Object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref Object OwnerData);

        [OperationContractAttribute(Action = "http://kactus/IKNmRcontWCF/AS_DataRequest", ReplyAction = "http://kactus/IKNmRcontWCF/AS_DataRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        Object AS_DataRequest(string ProviderName, Object[] Data);

        [OperationContractAttribute(Action = "http://kactus/IKNmRcontWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKNmRcontWCF/AS_GetProviderNamesResponse")]
        [ServiceKnownType(typeof(object[]))]
        Object AS_GetProviderNames();

        [OperationContractAttribute(Action = "http://kactus/IKNmRcontWCF/AS_GetParams", ReplyAction = "http://kactus/IKNmRcontWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(object[]))]
        Object AS_GetParams(string ProviderName, ref Object OwnerData);

        [OperationContractAttribute(Action = "http://kactus/IKNmRcontWCF/AS_RowRequest", ReplyAction = "http://kactus/IKNmRcontWCF/AS_RowRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        Object AS_RowRequest(string ProviderName, Object Row, int RequestType, ref Object OwnerData);

        [OperationContractAttribute(Action = "http://kactus/IKNmRcontWCF/AS_Execute", ReplyAction = "http://kactus/IKNmRcontWCF/AS_ExecuteResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref Object Params, ref Object OwnerData);

        
        [OperationContractAttribute(Action="http://kactus/IKNmRcontWCF/ProgramLogin", ReplyAction="http://kactus/IKNmRcontWCF/ProgramLoginResponse")]
        [ServiceKnownType(typeof(object[]))]
        int ProgramLogin(Object[] pDataIN, out Object[] pDataOUT, out string pStError);

        [OperationContractAttribute(Action="http://kactus/IKNmRcontWCF/Generic", ReplyAction="http://kactus/IKNmRcontWCF/GenericResponse")]
        [ServiceKnownType(typeof(object[]))]
        int Generic(Object[] pDataIN, out Object[] pDataOUT);

        [OperationContractAttribute(Action="http://kactus/IKNmRcontWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKNmRcontWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();

        [OperationContractAttribute(Action="http://kactus/IKNmRcontWCF/ActualizarSalidas", ReplyAction="http://kactus/IKNmRcontWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        [OperationContractAttribute(Action="http://kactus/IKNmRcontWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKNmRcontWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(Object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out Object[] pDataOUT);

        [OperationContractAttribute(Action="http://kactus/IKNmRcontWCF/GenerarRMT", ReplyAction="http://kactus/IKNmRcontWCF/GenerarRMTResponse")]
        [ServiceKnownType(typeof(object[]))]
        int GenerarRMT(Object[] pDataIN);

        [OperationContractAttribute(Action="http://kactus/IKNmRcontWCF/AsignaEmpresa", ReplyAction="http://kactus/IKNmRcontWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(Object[] pDataIN);

        [OperationContractAttribute(Action="http://kactus/IKNmRcontWCF/EjecutarSQL", ReplyAction="http://kactus/IKNmRcontWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(Object[] pDataIN, out Object[] pDataOUT, out string pStError);

    }
}
