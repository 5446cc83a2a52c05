namespace KAcRPeCaBD.ServiceReference {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKAcRPeCaWCF", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IKAcRPeCaWCF {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcRPeCaWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKAcRPeCaWCF/AS_ApplyUpdatesResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcRPeCaWCF/AS_GetRecords", ReplyAction="http://kactus/IKAcRPeCaWCF/AS_GetRecordsResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref  object[] Params, ref object OwnerData);

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcRPeCaWCF/AS_DataRequest", ReplyAction="http://kactus/IKAcRPeCaWCF/AS_DataRequestResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcRPeCaWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKAcRPeCaWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcRPeCaWCF/AS_GetParams", ReplyAction="http://kactus/IKAcRPeCaWCF/AS_GetParamsResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcRPeCaWCF/AS_RowRequest", ReplyAction="http://kactus/IKAcRPeCaWCF/AS_RowRequestResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcRPeCaWCF/AS_Execute", ReplyAction="http://kactus/IKAcRPeCaWCF/AS_ExecuteResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref  object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcRPeCaWCF/ProgramLogin", ReplyAction="http://kactus/IKAcRPeCaWCF/ProgramLoginResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcRPeCaWCF/Generic", ReplyAction="http://kactus/IKAcRPeCaWCF/GenericResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcRPeCaWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKAcRPeCaWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcRPeCaWCF/ActualizarSalidas", ReplyAction="http://kactus/IKAcRPeCaWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcRPeCaWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKAcRPeCaWCF/BuscarPathProgramaArregloResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcRPeCaWCF/GenerarRMT", ReplyAction="http://kactus/IKAcRPeCaWCF/GenerarRMTResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcRPeCaWCF/AsignaEmpresa", ReplyAction="http://kactus/IKAcRPeCaWCF/AsignaEmpresaResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcRPeCaWCF/EjecutarSQL", ReplyAction="http://kactus/IKAcRPeCaWCF/EjecutarSQLResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }

}
