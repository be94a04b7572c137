using System;
using System.ServiceModel;

namespace KNmPrAuTBD.ServiceReference {
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
	[System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKNmPrAuTWCF", SessionMode=System.ServiceModel.SessionMode.Required)]
	public interface IKNmPrAuTWCF {
		
		[System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPrAuTWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKNmPrAuTWCF/AS_ApplyUpdatesResponse")]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
		object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
		
		[System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPrAuTWCF/AS_GetRecords", ReplyAction="http://kactus/IKNmPrAuTWCF/AS_GetRecordsResponse")]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
		object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
		
		[System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPrAuTWCF/AS_DataRequest", ReplyAction="http://kactus/IKNmPrAuTWCF/AS_DataRequestResponse")]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
		object AS_DataRequest(string ProviderName, object[] Data);
		
		[System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPrAuTWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKNmPrAuTWCF/AS_GetProviderNamesResponse")]
		object AS_GetProviderNames();
		
		[System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPrAuTWCF/AS_GetParams", ReplyAction="http://kactus/IKNmPrAuTWCF/AS_GetParamsResponse")]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
		object AS_GetParams(string ProviderName, ref object OwnerData);
		
		[System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPrAuTWCF/AS_RowRequest", ReplyAction="http://kactus/IKNmPrAuTWCF/AS_RowRequestResponse")]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
		object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
		
		[System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPrAuTWCF/AS_Execute", ReplyAction="http://kactus/IKNmPrAuTWCF/AS_ExecuteResponse")]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
		void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
		
		[System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPrAuTWCF/ProgramLogin", ReplyAction="http://kactus/IKNmPrAuTWCF/ProgramLoginResponse")]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
		int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
		
		[System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPrAuTWCF/Generic", ReplyAction="http://kactus/IKNmPrAuTWCF/GenericResponse")]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
		int Generic(object[] pDataIN, out object[] pDataOUT);
		
		[System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPrAuTWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKNmPrAuTWCF/BuscarFechaServidorResponse")]
		System.DateTime BuscarFechaServidor();
		
		[System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPrAuTWCF/ActualizarSalidas", ReplyAction="http://kactus/IKNmPrAuTWCF/ActualizarSalidasResponse")]
		void ActualizarSalidas(string pStCodProg);
		
		[System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPrAuTWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKNmPrAuTWCF/BuscarPathProgramaArregloResponse")]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
		void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
		
		[System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPrAuTWCF/GenerarRMT", ReplyAction="http://kactus/IKNmPrAuTWCF/GenerarRMTResponse")]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
		int GenerarRMT(object[] pDataIN);
		
		[System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPrAuTWCF/AsignaEmpresa", ReplyAction="http://kactus/IKNmPrAuTWCF/AsignaEmpresaResponse")]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
		void AsignaEmpresa(object[] pDataIN);
		
		[System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPrAuTWCF/EjecutarSQL", ReplyAction="http://kactus/IKNmPrAuTWCF/EjecutarSQLResponse")]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
		int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
		
		[System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPrAuTWCF/ExecRemoteFunction", ReplyAction="http://kactus/IKNmPrAuTWCF/ExecRemoteFunctionResponse")]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
		int ExecRemoteFunction(string FunctionName, object[] pDataIn, out object[] pDataOut, out string pStError);
		
		[System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPrAuTWCF/Progreso", ReplyAction="http://kactus/IKNmPrAuTWCF/ProgresoResponse")]
		[System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
		int Progreso(object[] pDataIn, out object[] pDataOut, out string pStError);
	}
}
