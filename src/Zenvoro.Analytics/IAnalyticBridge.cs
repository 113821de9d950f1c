/*
 * Declares the delegates and the contract for an analytics bridge that accepts ILog entries
 * through Log and uploads them. Upload work is created by the assignable UploadOpFactoryFunc.
 * Logging, upload start, upload success and upload failure each raise their own event with the
 * bridge and the log. UploadingEnabled and ConcurrentUploadCap are settable properties, next to
 * the read-only IsUploading flag.
 */
using eldalio.Operations;

namespace Zenvoro.Analytics
{
	public delegate void AnalyticBridgeDelegate(IAnalyticBridge bridge);
	public delegate void AnalyticBridgeLogDelegate(IAnalyticBridge bridge, ILog log);
	public delegate void AnalyticBridgeLogUploadDelegate(IAnalyticBridge bridge, ILog log);
	public delegate void AnalyticBridgeLogUploadFailedDelegate(IAnalyticBridge bridge, ILog log, string error);
	
	public delegate IAnalyticUploadOp UploadOpFactoryDelegate(ILog log);
	
	public delegate Zenvoro.Content.Cache.IDownloadCacheWebBridge WebBridgeFactoryDelegate();
	
	public interface IAnalyticBridge
	{
		
		
		//logged an event
		event AnalyticBridgeLogDelegate LoggedEvent;
		
		//upload started
		event AnalyticBridgeLogUploadDelegate LogUploadStartedEvent;
		
		//successfully uploaded log
		event AnalyticBridgeLogUploadDelegate LogUploadedEvent;
		
		//failed to upload log
		event AnalyticBridgeLogUploadFailedDelegate LogUploadFailedEvent;
		
		
		
		//gets/sets the create upload operation func
		UploadOpFactoryDelegate UploadOpFactoryFunc {get;set;}
		
		
		
		
		
		string Identifier {get;}
		
		
		
		
		
		
		
		
		
		
		
		
		
		bool IsUploading {get;}
		bool UploadingEnabled {get; set;}
		int ConcurrentUploadCap {get; set;}
		
		
		//log an event
		void Log(ILog log);
		
		
		
		
			
	
	}
}
