using System;
using System.IO;
using System.Text;
using System.Security;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Xml.Schema;
using System.Diagnostics;
using System.Collections;
using System.Linq;

using System.Reflection;

namespace LineshaftDotMedHelper
{
	public class DotMedAdapter
	{

		private XmlSerializer _publishReqSerializer = null;
		private XmlSerializer _notifyReqSerializer = null;
		private XmlSerializer _subscribeReqSerializer = null;
		/// <summary>
		/// This owner instance is used as the subscription target in CreateSubscribeXml and as
		/// OWNERINSTANCE on every context control request.
		/// </summary>
		private string m_sOwnerInstance ;
		public DotMedAdapter( string strOwnerInstance )
		{
			m_sOwnerInstance = strOwnerInstance;
			CreateSerializers();

		}

		/// <summary>
		/// Internal helper to create the serializers objects central to this 
		/// class.
		/// </summary>
		private void CreateSerializers()
		{
			// The serializers are built once per adapter and reused, because constructing an
			// XmlSerializer is costly.
			_publishReqSerializer = new XmlSerializer(typeof(PublishRequest));
			_notifyReqSerializer = new XmlSerializer(typeof(NotifyRequest));
			_subscribeReqSerializer = new XmlSerializer(typeof(SubscribeRequest));
		}

		/// <summary>
		/// Internal helper to prep the specified object for usage in serialization.
		/// </summary>
		/// <param name="nr">Request object</param>
		/// <returns>Boolean indicating success/failure</returns>
		private bool PrepareForSerialization(NotifyRequest nr)
		{
			bool success = true;

			// Need to convert our internal storage format of DataElementList
			// to the array of data elements expected for the native DM object
			try
			{
				// XmlSerializer writes the data array, not DataFieldList, so the list must be
				// copied into the array before every serialization. Any element added after this
				// copy will not appear in the output.
				nr.data = (DataElement[])nr.DataFieldList.ToArray(typeof(DataElement));
			}
			catch( Exception e )
			{
				Trace.WriteLine( e.ToString());
				success = false;
			}
			return success;
		}


		/// <summary>
		/// Serializes a SubscribeRequest object to XML
		/// </summary>
		/// <param name="sr">SubscribeRequest object</param>
		/// <returns>String containing XML for the specified object</returns>
		public string SerializeSubscribeRequest(SubscribeRequest sr,bool fixPrefix)
		{
			string serObj = "";

			// Specify a namespace in order to avoid defaulting to "xsi" as
			// prefix.
			XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
			ns.Add("p1", "http://ws.dataexchange.example/dataexchange/");
			StringBuilder sb = new StringBuilder();
			XmlWriterSettings xmlSettings = new XmlWriterSettings();

			xmlSettings.Indent = true;
			xmlSettings.Encoding = UTF8Encoding.UTF8;
                   
            using (XmlWriter xw = XmlWriter.Create(sb,xmlSettings))
            {
                // The declaration is written by hand as a processing instruction so that it
                // carries standalone="no". Because the target is a StringBuilder, the writer's
                // Encoding setting does not change the characters produced.
                xw.WriteProcessingInstruction("xml", "version=\"1.0\" encoding=\"UTF-8\" standalone=\"no\"");
                if (_subscribeReqSerializer != null)   
                {
				   _subscribeReqSerializer.Serialize(xw, sr, ns); 
				   // The StringBuilder is read while the writer is still open, so the content must
				   // already have been flushed by Serialize at this point. If the serializer is
				   // null, serObj stays "".
				   serObj = sb.ToString();
                }
		        else
		        {
			        Trace.WriteLine("The publish request serializer is null!");
		        }
            }
			// We expect some prefixes to be "p1".  It just so happens that the
			// serializer serialized these elements to it's internal "xsi"
			// string. 
			if (fixPrefix == true)
			{
				// This is plain text replacement over the whole XML string, so every occurrence of
				// each word is rewritten, not just element names.
				serObj = serObj.Replace("subscribeRequest", "p1:subscribeRequest");
				serObj = serObj.Replace("target", "p1:target");
				serObj = serObj.Replace("topic", "p1:topic");
				serObj = serObj.Replace("source", "p1:source");
			}
			return serObj;
		}

		/// <summary>
		/// Serializes a PublishRequest object to XML
		/// </summary>
		/// <param name="pr">PublishRequest object</param>
		/// <returns>String containing XML for the specified object</returns>
		public string SerializePublishRequest(PublishRequest pr,bool fixPrefix)
		{
			string serObj = "";

			// If copying DataFieldList into data fails, serObj stays empty; with fixPrefix the
			// Replace still runs on the empty string. Callers detect this through Length == 0.
			if (PrepareForSerialization(pr) == true)
			{
				XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
				// Registering an empty prefix and namespace stops the serializer from adding its
				// default xsi/xsd namespace declarations to the publish request.
				ns.Add("", "");
				StringBuilder sb = new StringBuilder();
				XmlWriterSettings xmlSettings = new XmlWriterSettings();

				xmlSettings.Indent = true;
				xmlSettings.Encoding = UTF8Encoding.UTF8;
                
                using (XmlWriter xw = XmlWriter.Create(sb, xmlSettings))
                {
                   xw.WriteProcessingInstruction("xml", "version=\"1.0\" encoding=\"UTF-8\" standalone=\"no\"");
                   if (_publishReqSerializer != null)
                   {
                       _publishReqSerializer.Serialize(xw, pr, ns);
                       serObj = sb.ToString();
                   }
                   else
                   {
                       Trace.WriteLine("The publish request serializer is null!");
                   }
                }
            }
			// We expect some prefixes to be "p1".  It just so happens that the
			// serializer serialized these elements to it's internal "xsi"
			// string. 
			if (fixPrefix == true)
			{
				// Only the root name is prefixed here. Container requests built by
				// CreateContextControlRequest call this with true, while their embedded payload
				// calls it with false.
				serObj = serObj.Replace("publishRequest", "p1:publishRequest");
			}
			return serObj;
		}

		/// <summary>
		/// Helper method to prepare the contents of a notification for deseralization.
		/// The DM Browser provides prefixed root elements such as "p1:notifyRequest"
		/// or "p1:publishRequest". This method strips the "p1" prefix from the
		/// root element names.
		/// </summary>
		/// <param name="xml">Original notification request xml</param>
		private void PrepareForDeserialization( ref string xml )
		{
			// The notification root names are unprefixed here so they match the root names the
			// serializers created in CreateSerializers expect; without this, Deserialize would not
			// recognise the root element.
			xml = xml.Replace("p1:publishRequest", "publishRequest");
			xml = xml.Replace("p1:notifyRequest", "notifyRequest");
		}


		/// <summary>
		/// Retrieves the source publish request of the notification passed in
		/// </summary>
		/// <param name="req">Notification object</param>
		/// <returns>Publish request object</returns>
		public PublishRequest GetSourcePublishRequest( NotifyRequest req)
		{
			try
			{
				// The source request is carried as serialized XML text inside the notification's
				// PAYLOAD element.
				string payload = req.GetDataElementString( "PAYLOAD" );

				if (payload.Trim().Length == 0)
				{
					// Passed on as it is by the handler below, so callers can tell an empty or
					// missing payload from a deserialization error.
					throw new DotMedAdapterException(ErrorType.ET_SOURCEREQNOTFOUND, "Source request not found");
				}

				PublishRequest pr = DeserializePublishRequest( payload );
				
				return pr;
			}
			catch (DotMedAdapterException ex) when (ex.Type == ErrorType.ET_SOURCEREQNOTFOUND)
			{
				throw;
			}
			catch (Exception ex)
			{
				Trace.WriteLine(ex.ToString());
				// Every other failure, including a deserialization error, is reported with the same
				// error type; the details go only to Trace.
				throw(new DotMedAdapterException( ErrorType.ET_SERIALIZEFAILED,"Serialize failed" ));
			}
		}

		/// <summary>
		/// Handles the deserialization of a notification xml to it's corresponding
		/// managed object representation.
		/// </summary>
		/// <param name="xml">Source notify request xml</param>
		/// <returns>Native notify request object</returns>
		public NotifyRequest DeserializeNotifyRequest( string xml )
		{
			NotifyRequest req = null;

			// The "p1:" root prefixes are stripped before deserializing so the root element
			// matches what _notifyReqSerializer expects.
			PrepareForDeserialization( ref xml );

			// Out of the box implementation of the Xml serialization stuff if
			// sufficient for the NotifyRequest
			using (TextReader reader = new StringReader( xml))
			{
				req = (NotifyRequest)_notifyReqSerializer.Deserialize( reader );
			}

			return req;
		}

		/// <summary>
		/// Handles the deserialization of a publish request xml to its corresponding
		/// manage object representation.
		/// </summary>
		/// <param name="xml">Source publish request xml</param>
		/// <returns>Native publish request object</returns>
		public PublishRequest DeserializePublishRequest( string xml)
		{
			PublishRequest pr = null;

			// The same prefix stripping as for notifications, so the root element matches what
			// _publishReqSerializer expects.
			PrepareForDeserialization( ref xml );

			// Out of the box implementation of the Xml serialization stuff if
			// sufficient for the PublishRequest
			using (TextReader reader = new StringReader( xml))
			{
				pr = (PublishRequest)_publishReqSerializer.Deserialize( reader );
			}

			return pr;
		}

		/// <summary>
		/// Helper to factor out the usual stuff needed for creating a publish
		/// message.  Client then need only go in and set the specific topic name
		/// they are interested in.
		/// </summary>
		/// <returns>Publish request object</returns>
		private PublishRequest CreatePublishRequest()
		{
			// The data set fields are set to empty strings rather than left null, so the
			// serializer still writes them. Topic is created here so that callers only need to set
			// its name.
			PublishRequest pr = new PublishRequest();

			// Most fields are empty on our side
			pr.dataSet = new DataSet();
			pr.dataSet.series = "";
			pr.dataSet.subsetId = new DataSetSubsetId();
			pr.dataSet.subsetId.key = "";
			pr.dataSet.subsetId.value = "";

			pr.topic = new Topic();
			return pr;
		}


		/// <summary>
		/// Helper to factor out the code that is common between the various create
		/// subscription requests.  Only difference is the topic name and optionally
		/// the target.
		/// </summary>
		/// <param name="topic"></param>
		/// <param name="target"></param>
		/// <returns></returns>
		private SubscribeRequest GetSubscribeRequest(string topic, string target, string source)
		{
			SubscribeRequest req = new SubscribeRequest();

			// Specifiy the same topic that we will publish later.
			req.topic = new Topic();
			// Subscriptions are always marked non-cacheable.
			req.topic.cacheable = false;
			req.topic.name = topic;

			// Specify the name of our local instance
			req.target = target;

			// An empty or whitespace-only source leaves req.source unset, so the subscription is
			// not limited to one source. Note that source must not be null, because Trim is called
			// on it.
			if (String.Empty != source.Trim())
			{
				// Need to optionally also limit subscriptions to a single source
				// request.
				req.source = new string[1];
				req.source[0] = source;
			}

			return req;
		}

		/// <summary>
		/// Factory method to create subscription requests for LineShaft DM eventing.
		/// </summary>
		/// <param name="topic">topic name</param>
		/// <param name="target">target application instance</param>
		/// <returns>xml string # of specified subscription request</returns>
		public string CreateSubscribeRequest(string topic, string target)
		{
			// Checking Length means null arguments throw NullReferenceException here, not
			// DotMedAdapterException. This check also runs before any request is built.
			if( topic.Length == 0 || target.Length == 0)
				throw(new DotMedAdapterException( ErrorType.ET_INVALIDARGS ,"Invalid input.Please check the parameters" ));

			SubscribeRequest req = GetSubscribeRequest( topic, target, "");
			string serObj = SerializeSubscribeRequest( req, true );
			// SerializeSubscribeRequest returns "" on failure, never null, so an empty result
			// passes this check.
			if( serObj == null )
				throw(new DotMedAdapterException( ErrorType.ET_SERIALIZEFAILED,"Serialization failed" ));
			return serObj;
		}

		/// <summary>
		/// Constructs the async subscriber xml for the plugin context control
		/// subscription. 
		/// </summary>
		/// <param name="target">target channel for publishing and subscribing</param>
		/// <returns>string xml of the subscription for this plugin's context control responses</returns>
		public string CreateContextResponseSubscriptionAsync(string target)
		{
			if( target.Length == 0 )
				throw( new DotMedAdapterException(ErrorType.ET_INVALIDARGS, "Invalid input.Please check the parameters"));

			// Subscribe request to tell DM Browser this is our plugin's context control
			// response subscription.
			SubscribeRequest req = GetSubscribeRequest(target+".CTX_CTRL_MESSAGE_RESPONSE",target, "LineShaftPluginManager");
			
			string serObj = SerializeSubscribeRequest( req, true );

			if( serObj == null )
				throw(new DotMedAdapterException( ErrorType.ET_SERIALIZEFAILED, "Serialization failed"));

			return serObj;
		}

		/// <summary>
		/// Constructs the synchronous subscriber xml for Context control. This
		/// corresponds to the Setcontext calls into the plugin
		/// </summary>
		/// <param name="target"></param>
		/// <returns></returns>
		public string CreateContextResponseSubscriptionSync(string target)
		{
			return CreateContextResponseSubscriptionSync( target, "ViewerPlugin" );
		}

		public string CreateContextResponseSubscriptionSync(string target, string source)
		{
			if( target.Length == 0 || source.Length == 0 )
				throw( new DotMedAdapterException(ErrorType.ET_INVALIDARGS, "Invalid input.Please check the parameters"));

			// Subscribe request to tell DM Browser this is our plugin's context control
			// response subscription.
			SubscribeRequest req = GetSubscribeRequest(target+".LS_PLUGIN_SETCONTEXT_RESPONSE",target, source);
			
			string serObj = SerializeSubscribeRequest( req, true );

			if( serObj == null )
				throw(new DotMedAdapterException( ErrorType.ET_SERIALIZEFAILED, "Serialization failed"));

			return serObj;
		}

		/// <summary>
		/// Constructs the async subscriber xml for Load messages
		/// </summary>
		/// <param name="target"></param>
		/// <returns></returns>
		public string CreateLoadResponseSubscription(string target)
		{
			if( target.Length == 0 )
				throw( new DotMedAdapterException(ErrorType.ET_INVALIDARGS, "Invalid input.Please check the parameters"));

			// Subscribe request to tell DM Browser this is our plugin's Load
			// response subscription.
			SubscribeRequest req = GetSubscribeRequest(target+".LS_PLUGIN_LOAD_RESPONSE",target, "LineShaftPluginManager");
			
			string serObj = SerializeSubscribeRequest( req, true );

			if( serObj == null )
				throw(new DotMedAdapterException( ErrorType.ET_SERIALIZEFAILED, "Serialization failed"));

			return serObj;
		}
		/// <summary>
		/// Constructs subscriber request to subscribe to notification of topic 
		/// </summary>
		public string CreateSubscribeXml(string strTopicName, string strSource)
		{
			// The owner instance given to the constructor is always the subscription target here.
			SubscribeRequest req = GetSubscribeRequest(strTopicName, m_sOwnerInstance , strSource);
			string serObj = SerializeSubscribeRequest( req, true );
			if (serObj == null)
				throw( new DotMedAdapterException( ErrorType.ET_SERIALIZEFAILED, "Serialization failed" ));
			return (serObj);
		}
		/// <summary>
		///  Constructs publish request to publish the key-value pair specified through strKey and strValue
		/// </summary>
		/// 
		public string CreatePublishXml(string strTopicName, string strSource, string strKey, string strValue)
		{
			string serObj = string.Empty;
			
			PublishRequest pr = CreatePublishRequest();

			// Give it a Topic name
			pr.topic.name = strTopicName;

			// Who the message actually originates from.  This is used by the
			// publisher side to detect replication loops, not needed by the receiving
			// clients.
			pr.source = strSource;

			pr.AddDataElementString( strKey, DataType.STRING, DeliveryType.STRING, strValue);

			serObj = SerializePublishRequest( pr, true );
			// Failure shows up as an empty string from SerializePublishRequest, which is why this
			// checks Length.
			if( serObj.Length == 0 )
				throw(new DotMedAdapterException( ErrorType.ET_SERIALIZEFAILED, "Serialized failed" ));

			return (serObj);
		}

		/// <summary>
		/// Constructs publish request to publish the key-value pair specified through strKey and strValue
		/// with an unencrypted password
		/// </summary>
		public string CreateSetContextXml(string strTopicName, string strOwnerInstance, string strKey, string strValue,  string strModuleName, string strAppPath = "")
		{
			string serObj = string.Empty;
			
			PublishRequest pr = CreatePublishRequest();

			// Give it a Topic name
			pr.topic.name = strTopicName;

			// Who the message actually originates from.  This is used by the
			// publisher side to detect replication loops, not needed by the receiving
			// clients.
			pr.source = strOwnerInstance;

			pr.AddDataElementString( strKey, DataType.STRING, DeliveryType.STRING, strValue);
			pr.AddDataElementString( "OWNERINSTANCE", DataType.STRING, DeliveryType.STRING, strOwnerInstance );
			pr.AddDataElementString( "MODULENAME", DataType.STRING, DeliveryType.STRING, strModuleName );
			// APPNAME is deliberately the same value as MODULENAME.
			pr.AddDataElementString( "APPNAME", DataType.STRING, DeliveryType.STRING, strModuleName );

			// REPORTING_APPPATH is added only when a non-empty path is given; the default "" omits
			// it.
			if( strAppPath.Length != 0)
			{
				pr.AddDataElementString( "REPORTING_APPPATH", DataType.STRING, DeliveryType.STRING, strAppPath );
			}

			// The check is case-sensitive on strValue. Any value containing "Password" gets the
			// extra NONENCRYPTED_PASSWORD flag set to "TRUE".
			if(strValue.Contains("Password"))
			{
				pr.AddDataElementString( "NONENCRYPTED_PASSWORD", DataType.STRING, DeliveryType.STRING, "TRUE" );
			}

			serObj = SerializePublishRequest( pr, true );
			if( serObj.Length == 0 )
				throw(new DotMedAdapterException( ErrorType.ET_SERIALIZEFAILED, "Serialized failed" ));

			return (serObj);
		}

		/// <summary>
		/// Retrieve specified parameter values out of the notification object.
		/// </summary>
		/// <param name="strKey">string containing the parameter name</param>
		/// <param name="xml">notification object information</param>
		/// <returns>parameter value for the specified input key</returns>
		public string GetParameterDetails(string xml, string strKey)
		{
			NotifyRequest Notifyreq = DeserializeNotifyRequest( xml);
			string result = Notifyreq.GetDataElementString( strKey );
			return result;
		}

		/// <summary>
		/// Subscriber request to be invoked after the driver asks if we handle
		/// Load messages for any of it's handled formats.
		/// </summary>
		/// <param name="target"></param>
		/// <returns></returns>
		public string CreateLoadResponseSubscriptionInternal(string target)
		{
			if( target.Length == 0 )
				throw(new DotMedAdapterException(ErrorType.ET_INVALIDARGS, "Invalid input.Please check the parameters" ));

			// Unlike CreateLoadResponseSubscription, this topic is not prefixed with target, and
			// the source is ViewerPlugin.
			SubscribeRequest req = GetSubscribeRequest("LS_PLUGIN_LOAD_RESPONSE", target,"ViewerPlugin");
			
			string serObj = SerializeSubscribeRequest( req, true );

			if( serObj == null )
				throw(new DotMedAdapterException( ErrorType.ET_SERIALIZEFAILED,"Serialization failed" ));

			return serObj;
		}
		
		public string CreateCloseResponseSubscription(string target)
		{
			if( target.Length == 0 )
				throw(new DotMedAdapterException(ErrorType.ET_INVALIDARGS, "Invalid input.Please check the parameters" ));

			// Subscribe request to tell DM Browser this is our plugin's Close
			// response subscription.
			SubscribeRequest req = GetSubscribeRequest(target+".LS_PLUGIN_CLOSE_RESPONSE",target, "LineShaftPluginManager");
			
			string serObj = SerializeSubscribeRequest( req, true );


			if( serObj == null )
				throw(new DotMedAdapterException( ErrorType.ET_SERIALIZEFAILED,"Serialization failed" ));

			return (serObj);
		}

		/// <summary>
		/// Constructs the async subscriber xml for the plugin viewer error message.
		/// </summary>
		/// <param name="target">target channel for publishing and subscribing</param>
		/// <returns>string xml of the subscription for this plugin's viewer error messages</returns>
		public string CreateVwrErrorResponseSubscription(string target)
		{
			if( target.Length == 0 )
				throw( new DotMedAdapterException(ErrorType.ET_INVALIDARGS, "Invalid input.Please check the parameters"));

			// An empty source leaves this subscription unrestricted by sender.
			SubscribeRequest req = GetSubscribeRequest(target+".VIEWER_ERROR",target,"");
			
			string serObj = SerializeSubscribeRequest( req, true );

			if( serObj == null )
				throw(new DotMedAdapterException( ErrorType.ET_SERIALIZEFAILED, "Serialization failed"));

			return serObj;
		}

		public string CreateActiveStudyResponseSubscription(string target)
		{
			if (target.Length == 0)
				throw(new DotMedAdapterException(ErrorType.ET_INVALIDARGS, "Invalid input.Please check the parameters" ));

			// Subscribe request to tell DM Browser this is our plugin's active study
			// context subscription.
			SubscribeRequest req = GetSubscribeRequest(target + ".ACTIVE_STUDY_CONTEXT", target, "LineShaftPluginManager");

			string serObj = SerializeSubscribeRequest(req, true);


			if (serObj == null)
				throw(new DotMedAdapterException( ErrorType.ET_SERIALIZEFAILED, "Serialization failed" ));

			return serObj;
		}

		/// <summary>
		///  Constructs an Async Load request message to be posted to DM
		/// </summary>
		/// <param name="ownerInst">Owner instance name</param>
		/// <param name="moduleName">Module name</param>
		/// <returns>Load request message</returns>
		public string CreatePluginLoadRequest(string ownerInst, string moduleName, long id )
		{
			string serObj = string.Empty;

			if( ownerInst.Length == 0 || moduleName.Length == 0 )
				throw(new DotMedAdapterException(ErrorType.ET_INVALIDARGS, "Invalid input.Please check the parameters"));

			PublishRequest pr = CreatePublishRequest();

			// Give it a Topic name
			pr.topic.name = "LS_PLUGIN_LOAD";

			// Static context setup. We're telling the world about us.
			pr.AddDataElementString( "OWNERINSTANCE", DataType.STRING, DeliveryType.STRING, ownerInst );
			pr.AddDataElementString( "MODULENAME", DataType.STRING, DeliveryType.STRING, moduleName );
			pr.AddDataElementString( "OWNER_TYPE", DataType.STRING, DeliveryType.STRING, "AMBIENT" );
			pr.AddDataElementLong( "MESSAGE_ID", DataType.LONG, DeliveryType.LONG, id );

			serObj = SerializePublishRequest( pr, true );
			if( serObj.Length == 0 )
				throw(new DotMedAdapterException(ErrorType.ET_SERIALIZEFAILED, "Serialized failed"));

			return serObj;
		}

		/// <summary>
		///  Constructs an Async Load request message to be posted to DM
		/// </summary>
		/// <param name="ownerInst">Owner instance name</param>
		/// <param name="moduleName">Module name</param>
		/// <param name="loadAmbient">True if ambient</param>
		/// <returns>Load request message</returns>
		public string CreatePluginLoadRequest(string ownerInst, string moduleName, long id , bool loadAmbient)
		{
			string serObj = string.Empty;

			if( ownerInst.Length == 0 || moduleName.Length == 0 )
				throw(new DotMedAdapterException(ErrorType.ET_INVALIDARGS, "Invalid input.Please check the parameters"));

			PublishRequest pr = CreatePublishRequest();

			// Give it a Topic name
			pr.topic.name = "LS_PLUGIN_LOAD";

			// Static context setup. We're telling the world about us.
			pr.AddDataElementString( "OWNERINSTANCE", DataType.STRING, DeliveryType.STRING, ownerInst );
			pr.AddDataElementString( "MODULENAME", DataType.STRING, DeliveryType.STRING, moduleName );
			// The three-argument overload always sends AMBIENT; this overload lets the caller
			// choose NORMAL instead.
			string ownerType = loadAmbient?"AMBIENT":"NORMAL";
			pr.AddDataElementString( "OWNER_TYPE", DataType.STRING, DeliveryType.STRING, ownerType );
			pr.AddDataElementLong( "MESSAGE_ID", DataType.LONG, DeliveryType.LONG, id );

			serObj = SerializePublishRequest( pr, true );
			if (serObj.Length == 0)
				throw(new DotMedAdapterException(ErrorType.ET_SERIALIZEFAILED, "Serialized failed"));

			return serObj;
		}


		/// <summary>
		///  Constructs an Async Load request message to be posted to DM
		/// </summary>
		/// <param name="ownerInstance">Owner instance name</param>
		/// <param name="moduleName">Module name</param>
		/// <returns>Load request message</returns>
		public string CreatePluginLoadRequest(string ownerInstance, string moduleName)
		{
			string serObj = string.Empty;


			if( ownerInstance.Length == 0 || moduleName.Length == 0 )
				throw(new DotMedAdapterException(ErrorType.ET_INVALIDARGS, "Invalid input.Please check the parameters"));

			PublishRequest pr = CreatePublishRequest();

			// Give it a Topic name
			pr.topic.name = "LS_PLUGIN_LOAD";

			// The source is a hint to the specific plugin instance to load.  Under
			// certain error conditions we need to perform custom processing and
			// need to unshackle from the default case where only the first
			// plugin load request is processed.
			pr.source = ownerInstance;

			// Static context setup. We're telling the world about us.
			pr.AddDataElementString( "OWNERINSTANCE", DataType.STRING, DeliveryType.STRING, ownerInstance );
			pr.AddDataElementString( "MODULENAME", DataType.STRING, DeliveryType.STRING, moduleName );
			pr.AddDataElementString( "APPNAME", DataType.STRING, DeliveryType.STRING, moduleName );

			serObj = SerializePublishRequest( pr, true );
			if( serObj.Length == 0 )
				throw(new DotMedAdapterException( ErrorType.ET_SERIALIZEFAILED, "Serialized failed" ));

			return serObj;
		}

		/// <summary>
		/// Constructs an Async Close request message to be posted to DM
		/// </summary>
		/// <param name="ownerInst">Owner instance name</param>
		/// <param name="moduleName">Module name</param>
		/// <returns>Close request message</returns>
		public string CreatePluginCloseRequest(string ownerInst, string moduleName , long id)
		{
			string serObj = string.Empty;

			if( ownerInst.Length == 0 || moduleName.Length == 0 )
				throw( new DotMedAdapterException(ErrorType.ET_INVALIDARGS, "Invalid input.Please check the parameters"));

			PublishRequest pr = CreatePublishRequest();

			// Give it a Topic name
			pr.topic.name = "LS_PLUGIN_CLOSE";

			// Static context setup. We're telling the world about us.
			pr.AddDataElementString( "OWNERINSTANCE", DataType.STRING, DeliveryType.STRING, ownerInst );
			pr.AddDataElementString( "MODULENAME", DataType.STRING, DeliveryType.STRING, moduleName );
			pr.AddDataElementString( "OWNER_TYPE", DataType.STRING, DeliveryType.STRING, "AMBIENT" );
			pr.AddDataElementLong( "MESSAGE_ID", DataType.LONG, DeliveryType.LONG, id );

			serObj = SerializePublishRequest( pr, true );
			if( serObj.Length == 0 )
				throw(new DotMedAdapterException(ErrorType.ET_SERIALIZEFAILED,"Serialized failed"));

			return serObj;
		}

		/// <summary>
		/// Constructs the bare-bones unencrypted password-containing PublishRequest.
		/// </summary>
		/// <param name="pubReq">Publish request</param>
		/// <param name="ownerInst">Owner instance</param>
		/// <param name="moduleName">Module name</param>
		/// <param name="id">ID number</param>
		/// <param name="bUncache">Boolean specifying whether to cache</param>
		/// <returns>Bare-bones unencrypted password-containing PublishRequest</returns>
		public string CreateSetContextWithCCRequest( PublishRequest pubReq,
			string ownerInst, string moduleName, long id, bool bUncache )
		{
			string serObj = string.Empty;

			if( ownerInst.Length == 0 || moduleName.Length == 0 )
			{
				throw(new DotMedAdapterException(ErrorType.ET_INVALIDARGS, "Invalid input.Please check the parameters"));
			}
			// This mutates the caller's pubReq, overwriting its topic and source and appending
			// elements. Calling it twice on the same object adds duplicate keys.
			pubReq.topic.name = "LS_PLUGIN_SETCONTEXT";			

			pubReq.source = ownerInst;

			pubReq.AddDataElementString( "OWNERINSTANCE", DataType.STRING, DeliveryType.STRING, ownerInst );
			pubReq.AddDataElementString( "CC_PLUGIN_CONTEXT", DataType.STRING, DeliveryType.STRING, "Y" );
			// Note the inversion: bUncache true sends "N", and false sends "Y".
			pubReq.AddDataElementString( "CACHE_CC_PLUGIN_CONTEXT", DataType.STRING, DeliveryType.STRING, !bUncache?"Y":"N" );
			pubReq.AddDataElementString( "MODULENAME", DataType.STRING, DeliveryType.STRING, moduleName );
			pubReq.AddDataElementLong( "MESSAGE_ID", DataType.LONG, DeliveryType.LONG, id );			

			serObj = SerializePublishRequest( pubReq, true );
			if( serObj.Length == 0 )
			{
				throw(new DotMedAdapterException( ErrorType.ET_SERIALIZEFAILED,"Serialized failed" ));
			}

			return serObj;
		}

		/// <summary>
		///  Constructs the publish request to be sent to plugin server for setting the context information
		/// </summary>
		public string CreateLoginRequest(string[] server, string[] userName, string[] password,
			string[] institution, long id)
		{
			// Only server and userName are checked for emptiness; password and institution are
			// passed through as given.
			if( server.Count() == 0 || userName.Count() == 0 )
				throw(new DotMedAdapterException(ErrorType.ET_INVALIDARGS, "Invalid input.Please check the parameters"));

			//  Build an innner login request
			PublishRequest loginReq = GetLoginRequest( server, userName, password, institution,id );
			// The login is wrapped as the PAYLOAD of a CTX_CTRL_MESSAGE that names ViewerPlugin as
			// the module.
			PublishRequest pr2 = CreateContextControlRequest( m_sOwnerInstance, "ViewerPlugin", loginReq );

			string serObj = SerializePublishRequest( pr2, true );
			if( serObj.Length == 0 )
				throw(new DotMedAdapterException( ErrorType.ET_SERIALIZEFAILED,"Serialized failed" ));
			return serObj;
		}

		/// <summary>
		/// Creates a publish request message for Worklist Plugin Login.
		/// </summary>
		/// <param name="server">Server name</param>
		/// <param name="userName">User name</param>
		/// <param name="password">Passoword</param>
		/// <param name="institution">Institution name</param>
		/// <param name="state">Worklist state</param>
		/// <returns></returns>
		public string CreateWLContextRequest(string[] server, string[] userName, string[] password,
			string[] institution, Constants.WorklistState state, bool bCloseAllViewers, string title)
		{
			if (server.Count() == 0 || userName.Length == 0)
				throw(new DotMedAdapterException(ErrorType.ET_INVALIDARGS, "Invalid input.Please check the parameters"));
			//  Build an innner login request
			PublishRequest loginReq = CreatePublishRequest();
			loginReq.topic.name = "LS_PLUGIN_SETCONTEXT";

			loginReq.AddDataElementStringArray("SERVER", DataType.STRING, DeliveryType.STRING, server);
			loginReq.AddDataElementStringArray("LOGIN", DataType.STRING, DeliveryType.STRING, userName);
			loginReq.AddDataElementStringArray("PASSWORD", DataType.STRING, DeliveryType.STRING, password);
			loginReq.AddDataElementStringArray("INSTITUTION", DataType.STRING, DeliveryType.STRING, institution);
			if (bCloseAllViewers)
			{
				// A MAXVIEWERS value of "0" is sent only when all viewers should close; otherwise
				// the element is omitted.
				loginReq.AddDataElementString( "MAXVIEWERS", DataType.STRING, DeliveryType.STRING, "0");
			}
			loginReq.AddDataElementString("TITLE", DataType.STRING, DeliveryType.STRING, title);
			// STATE carries the enum member name, not its numeric value.
			loginReq.AddDataElementString("STATE", DataType.STRING, DeliveryType.STRING, state.ToString());
			
			// The worklist context is addressed to WorkListPlugin rather than ViewerPlugin, and it
			// carries no MESSAGE_ID.
			PublishRequest pr2 = CreateContextControlRequest(m_sOwnerInstance, "WorkListPlugin", loginReq);

			string serObj = SerializePublishRequest( pr2, true );
			if( serObj.Length == 0 )
				throw(new DotMedAdapterException( ErrorType.ET_SERIALIZEFAILED,"Serialized failed" ));
			return serObj;
		}

		/// <summary>
		/// Creates the internal Login request.
		/// </summary>
		/// <param name="server">Server name.</param>
		/// <param name="userName">User name.</param>
		/// <param name="password">Password</param>
		/// <param name="institution">Institution name.</param>
		/// <param name="id">Sequence number</param>
		/// <returns>Login request object</returns>
		private PublishRequest GetLoginRequest(string[] server, string[] userName, string[] password,
			string[] institution, long id)
		{
			PublishRequest loginReq = CreatePublishRequest();			
			loginReq.topic.name = "LS_PLUGIN_SETCONTEXT";
			loginReq.AddDataElementStringArray( "SERVER", DataType.STRING, DeliveryType.STRING, server );
			loginReq.AddDataElementStringArray( "LOGIN", DataType.STRING, DeliveryType.STRING, userName );
			loginReq.AddDataElementStringArray( "PASSWORD", DataType.STRING, DeliveryType.STRING, password );
			loginReq.AddDataElementStringArray( "INSTITUTION", DataType.STRING, DeliveryType.STRING, institution );
			loginReq.AddDataElementLong( "MESSAGE_ID", DataType.LONG, DeliveryType.LONG, id );

			return loginReq;
		}

		private PublishRequest GetLoginRequestExternal(string[] server, string[] userName, string[] sessionToken,
			string[] institution, long id)
		{
			PublishRequest loginReq = CreatePublishRequest();
			loginReq.topic.name = "LS_PLUGIN_SETCONTEXT";
			loginReq.AddDataElementStringArray( "SERVER", DataType.STRING, DeliveryType.STRING, server );
			loginReq.AddDataElementStringArray( "LOGIN", DataType.STRING, DeliveryType.STRING, userName );
			// This external login variant sends IWSESSIONTOKEN in place of PASSWORD and sends no
			// INSTITUTION, even though an institution value is passed in.
			loginReq.AddDataElementStringArray( "IWSESSIONTOKEN", DataType.STRING, DeliveryType.STRING, sessionToken );
			loginReq.AddDataElementLong( "MESSAGE_ID", DataType.LONG, DeliveryType.LONG, id );

			return loginReq;
		}

		/// <summary>
		///  Constructs the publish request to be sent to plugin server for setting the context information
		/// </summary>
		public string CreateLogoutRequest(string[] server, string[] userName, long id)
		{
			if( server.Count() == 0 || userName.Count() == 0 )
				throw(new DotMedAdapterException(ErrorType.ET_INVALIDARGS, "Invalid input.Please check the parameters"));

			//  Build an innner logout request
			PublishRequest logoutReq = GetLogoutRequest( server, userName, id );
			PublishRequest pr2 = CreateContextControlRequest( m_sOwnerInstance, "ViewerPlugin", logoutReq );

			string serObj = SerializePublishRequest( pr2, true );
			if( serObj.Length == 0 )
				throw(new DotMedAdapterException( ErrorType.ET_SERIALIZEFAILED,"Serialized failed" ));
			return serObj;
		}

		/// <summary>
		/// Constructs the publish request to be sent to plugin server for 
		/// login and close all exams. 
		/// The main difference between the login request and the close-all-exams request is that 
		/// the close-all-exams request has an empty exam list
		/// </summary>
		public string CreateCloseAllExamsRequest ( string[] server, string[] userName, string[] pwd,
			string[] inst, long id )
		{
			if( server.Count() == 0 || userName.Count() == 0 )
				throw(new DotMedAdapterException(ErrorType.ET_INVALIDARGS, "Invalid input.Please check the parameters"));

			//  Build an innner login request
			PublishRequest loginReq = GetLoginRequest( server, userName, pwd, inst, id );

			// An empty array, not null, still produces an EXAM_IDENT element with no entries. Per
			// the summary above, the empty exam list is what separates close-all-exams from a
			// plain login.
			WorklistItem[] wItems = {};
			AddExams( loginReq, wItems  );

			PublishRequest pr2 = CreateContextControlRequest( m_sOwnerInstance, "ViewerPlugin", loginReq );

			string serObj = SerializePublishRequest( pr2, true );
			if( serObj.Length == 0 )
				throw(new DotMedAdapterException( ErrorType.ET_SERIALIZEFAILED,"Serialized failed" ));
			return serObj;
		}

		/// <summary>
		/// Constructs the PublishReq for the internal LS_PLUGIN_SETCONTEXT 
		/// request used for plugin logouts.
		/// </summary>
		/// <param name="server"></param>
		/// <param name="userName"></param>
		/// <param name="id"></param>
		/// <returns></returns>
		private PublishRequest GetLogoutRequest(string[] server, string[] userName, long id)
		{
			PublishRequest logoutReq = CreatePublishRequest();
			logoutReq.topic.name = "LS_PLUGIN_SETCONTEXT";
			logoutReq.AddDataElementStringArray( "SERVER", DataType.STRING, DeliveryType.STRING, server );
			logoutReq.AddDataElementStringArray( "LOGIN", DataType.STRING, DeliveryType.STRING, userName );
			logoutReq.AddDataElementLong( "MESSAGE_ID", DataType.LONG, DeliveryType.LONG, id );

			return logoutReq;
		}

		/// <summary>
		/// Adds the appropriate key/value pairs to request based on the
		/// parameters.
		/// </summary>
		/// <param name="req">Publish Request object</param>
		/// <param name="parms">OpenStudyParams object</param>
		public void AddStudyParms( PublishRequest req, OpenStudyParams parms )
		{
			// Booleans are sent as the lowercase text "true"/"false". A null cdp array is sent
			// empty, a null asDone array not at all.
			string[] strCdpArray = parms.cdp == null ? new string[0] : Array.ConvertAll(parms.cdp,
				delegate(bool element) { return (element == true ? "true" : "false"); });

			string[] strAsDoneArray = parms.asDone == null ? null : Array.ConvertAll(parms.asDone,
				delegate(bool element) { return (element == true ? "true" : "false"); });

			req.AddDataElementString("LANGUAGE", DataType.STRING, DeliveryType.STRING, parms.langID.ToString());
			req.AddDataElementString("REQUEST_PRIORS", DataType.STRING, DeliveryType.STRING, parms.requestPriors == true ? "true" : "false");
			// unfocused is sent as its decimal integer text, and LANGUAGE is sent the same way,
			// for example "9" by default.
			req.AddDataElementString("UNFOCUSED", DataType.STRING, DeliveryType.STRING, parms.unfocused.ToString());
			req.AddDataElementString("NOWAITDLG", DataType.STRING, DeliveryType.STRING, parms.noWaitDlg == true ? "true" : "false");
			if (parms.debugNew == true)
			{
				// DEBUG_NEW is only ever sent as "true"; when the flag is false the element is
				// left out.
				req.AddDataElementString("DEBUG_NEW", DataType.STRING, DeliveryType.STRING, parms.debugNew == true ? "true" : "false");
			}
			if (!string.IsNullOrEmpty(parms.studyClickTime))
			{
				req.AddDataElementString("STUDY_CLICK_TIME", DataType.STRING, DeliveryType.STRING, parms.studyClickTime);
			}
			// CDP is always sent, even when empty, whereas ASDONE and DONE_FLAGS are sent only
			// when non-empty.
			req.AddDataElementStringArray( "CDP", DataType.STRING, DeliveryType.STRING, strCdpArray);

			// Is this client doing auto-signing on the studies after opening?
			// Could be used by prefetch, or some directly via external startup
			// using the OpenStudyEx API
			if (strAsDoneArray != null && strAsDoneArray.Length > 0 )
			{
				req.AddDataElementStringArray( "ASDONE", DataType.STRING,
					DeliveryType.STRING, strAsDoneArray );
			}
			
			// Send along the list of specific flags that this client depends on for
			// markup behaviors.
			if( parms.done_flags != null && parms.done_flags.Length > 0 )
			{
                req.AddDataElementStringArray( "DONE_FLAGS", DataType.STRING,
                        DeliveryType.STRING, parms.done_flags );
			}

			//Send the check archive status flag
			req.AddDataElementString("CHECK_ARCHIVE_STATUS", DataType.STRING,
				DeliveryType.STRING, parms.eCheckArchiveStatus.ToString());

		}

		/// <summary>
		/// Adds one or more exams to the specified request object
		/// </summary>
		/// <param name="req">Publish Request object</param>
		/// <param name="exams">Array of WorklistItems or Exams</param>
		public void AddExams(PublishRequest req, WorklistItem[] exams)
		{
			ArrayList examAr = new ArrayList();

			if( exams != null )
			{
				foreach (WorklistItem wItem in exams)
				{
					// Each exam list entry has the form itemID*type:id, with each prior appended
					// as ,type:id. For example, item "7" with exam ACC:123 and one prior UID:456
					// gives "7*ACC:123,UID:456". The type is written as the EStudyType name.
					string wiPart = wItem.itemID.ToString() + "*";
					string examPart = wItem.exam.stdType+":"+wItem.exam.id;

					if (wItem.exam.priors != null)
					{
						foreach (Exam ex in wItem.exam.priors)
						{
							examPart = examPart +","+ex.stdType+":"+ex.id;
						}
					}
					examAr.Add(wiPart+examPart);
				}
			}
			// An EXAM_IDENT element is always added, even when exams is null or empty. In that
			// case the array has no entries, and that empty list is what
			// CreateCloseAllExamsRequest depends on.
			req.AddDataElementStringArray("EXAM_IDENT", DataType.STRING, DeliveryType.STRING, (string[])examAr.ToArray(typeof(string)));
		}

		public class WorklistItem
		{
			public Exam exam;
			public string itemID;

			public WorklistItem(string inItemID, Exam inExam)
			{
				this.itemID = inItemID;
				this.exam = inExam;
			}

			public WorklistItem()
			{
			}
		}

		public class Exam
		{
			public Exam()
			{
			}

			public string location;
			public EStudyType stdType;
			public string id;
			public Exam[] priors;
			public string[] attributes;
		}

		public enum EStudyType
		{
			ACC,
			NCD,
			UID
		}

		public enum ECheckArchiveStatus
		{
			/// <summary>
			/// DEFAULT is -1, so it is not the zero value of the enum; a zero-initialised field
			/// would read as NO_FORCE_CHECK.
			/// </summary>
			DEFAULT = -1,
			NO_FORCE_CHECK = 0, // Don't do force checking
			FORCE_CHECK = 1 // Do force checking

		};

		public class OpenStudyParams
		{
			public OpenStudyParams()
			{
				// These defaults apply unless the caller overrides them: language 9, and forced
				// archive checking.
				langID = 9;
				debugNew = false;
				eCheckArchiveStatus = ECheckArchiveStatus.FORCE_CHECK;
			}

			public int langID;
			public bool requestPriors;
			public int unfocused;
			public bool noWaitDlg;
			public string studyClickTime;
			public bool[] cdp;
			public bool[] asDone;
			public string[] done_flags;
			public bool debugNew;
			public ECheckArchiveStatus eCheckArchiveStatus;

		}

		public enum ESaveActionID
		{
			SAVE_PRESENTATION_STATE,		// Displaystate, no markups
			SAVE_PRESENTATION_STATE_COMP,	// Displaystate with markups
			MARK_STUDY_AS_DICTATED,			
			MARK_STUDY_AS_REVIEWED,
			SAVE_KEY_IMAGES,
			SAVE_CREATED_SERIES,
			PRINT_KEY_IMAGES,
			CLOSE_STUDY_AND_EXIT,
			FINISH_UP_IN_THE_BACKGROUND,
			LOAD_PRESENTATION_STATE_IN_STARTUP,
			MARK_STUDY_AS_QCED,
			SAVE_AW_3D_OBJECT // save AW 3D object
		}

		/// <summary>
		///  Constructs the Worklist publish request to be sent to plugin server for datafeeds/prefetch
		/// </summary>
		public string CreatePrefetchRequest(OpenStudyParams parms, WorklistItem[] exams, int currIndex, string[] server, string[] userName, 
			string[] password, string[] institution, long id)
		{
			PublishRequest loginReq = GetLoginRequest(server, userName, password, institution, id);
			AddStudyParms(loginReq, parms);
			AddExams(loginReq, exams);
			// The index is sent as text and is not checked against the number of exams.
			loginReq.AddDataElementString("CURRENT_CONTEXT_INDEX", DataType.STRING, DeliveryType.STRING, currIndex.ToString());

			PublishRequest contextRequest =  CreateContextControlRequest( m_sOwnerInstance, "ViewerPlugin", loginReq );

			string serObj = SerializePublishRequest( contextRequest, true );
			if( serObj.Length == 0 )
				throw(new DotMedAdapterException( ErrorType.ET_SERIALIZEFAILED,"Serialized failed" ));
			return serObj;
		}

		/// <summary>
		///  Constructs the Worklist publish request to be sent to plugin server for datafeeds/prefetch
		/// </summary>
		public string CreatePrefetchRequest(OpenStudyParams parms, WorklistItem[] exams, 
			int currIndex, string[] server, string[] userName, string[] password, 
			string[] institution, string[] addlCmdLineArgs, long id)
		{
			PublishRequest loginReq = GetLoginRequest(server, userName, password, institution, id);
			AddStudyParms(loginReq, parms);
			AddExams(loginReq, exams);
			loginReq.AddDataElementString("CURRENT_CONTEXT_INDEX", DataType.STRING, DeliveryType.STRING, currIndex.ToString());
			// ADD_COMMAND_LINE is added as given, so an empty array yields an element with no
			// values.
			loginReq.AddDataElementStringArray( "ADD_COMMAND_LINE", DataType.STRING, DeliveryType.STRING, addlCmdLineArgs);

			PublishRequest contextRequest =  CreateContextControlRequest( m_sOwnerInstance, "ViewerPlugin", loginReq );

			string serObj = SerializePublishRequest( contextRequest, true );
			if( serObj.Length == 0 )
				throw( new DotMedAdapterException( ErrorType.ET_SERIALIZEFAILED,"Serialized failed" ));
			return serObj;
		}


		/// <summary>
		///  Constructs the Publish request for a Pre-Prefetch call with a session id.
		/// </summary>
		public string CreatePrefetchRequest(string[] server, string[] userName, string[] sessionId, 
			string[] institution, int currIndex, WorklistItem[] exams, string[] addlCmdLineArgs, long id, 
			string PluginNames)
		{

			// sessionId is required in this overload because it takes the place of the password in
			// the external login.
			if (server.Count() == 0 || userName.Count() == 0 || sessionId.Count() == 0)
				throw(new DotMedAdapterException(ErrorType.ET_INVALIDARGS, "Invalid input.Please check the parameters"));

			// This overload adds no study parameters, only the exams, the index and the optional
			// lists.
			PublishRequest loginReq = GetLoginRequestExternal(server, userName, sessionId, institution, id);
			AddExams(loginReq, exams);
			loginReq.AddDataElementString("CURRENT_CONTEXT_INDEX", DataType.STRING, DeliveryType.STRING, currIndex.ToString());

			// PluginNames must not be null; an empty string leaves SYNC_PLUGIN_CONTEXT_LIST out.
			if (PluginNames.Length > 0)
			{
				loginReq.AddDataElementString("SYNC_PLUGIN_CONTEXT_LIST", DataType.STRING, DeliveryType.STRING, PluginNames);
			}

			loginReq.AddDataElementStringArray( "ADD_COMMAND_LINE", DataType.STRING, DeliveryType.STRING, addlCmdLineArgs);

			PublishRequest contextRequest =  CreateContextControlRequest( m_sOwnerInstance, "ViewerPlugin", loginReq );

			string serObj = SerializePublishRequest( contextRequest, true );
			if( serObj.Length == 0 )
				throw(new DotMedAdapterException( ErrorType.ET_SERIALIZEFAILED,"Serialized failed" ));
			return serObj;
		}

		/// <summary>
		/// Constructs the publish request for Context control (CTX_CTRL_MESSAGE)
		/// messages.  Context control messages are normally used alongside normal
		/// messages like Login, Logout, etc.  They are inclusive of mini payload
		/// requests and are the key mechanism by which we allow clients to 
		/// communicate amongst each other despite the DM Browser being the central
		/// hub.
		/// </summary>
		/// <param name="ownerInst">Name of owner instance</param>
		/// <param name="moduleName">Name of plugin module</param>
		/// <param name="payloadReq">Payload request object</param>
		/// <returns></returns>
		private PublishRequest CreateContextControlRequest(string ownerInst, string moduleName, PublishRequest payloadReq)
		{
			// Elements are added in a fixed order: OWNERINSTANCE, then MODULENAME, then PAYLOAD.
			PublishRequest pr = CreatePublishRequest();

			pr.topic.name = "CTX_CTRL_MESSAGE";
			pr.AddDataElementString("OWNERINSTANCE", DataType.STRING, DeliveryType.STRING, ownerInst);
			pr.AddDataElementString("MODULENAME", DataType.STRING, DeliveryType.STRING, moduleName);

			// Serialize PR. Need to suppress the normal serialization rule that
			// adds the namepsace 'p1' to the root node of the XML returned.  That
			// is correct for the contained PublishRequest object, but not for it's
			// container PR object, which expects the root element to be 'publishRequest".
			// (The unwanted portion is: p1:publishRequest)
			string req = SerializePublishRequest(payloadReq, false);

			pr.AddDataElementString("PAYLOAD", DataType.STRING, DeliveryType.STRING, req);

			return pr;
		}


	}

}
