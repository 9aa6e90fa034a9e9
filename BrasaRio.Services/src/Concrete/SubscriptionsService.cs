using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Concrete.Internal;
using BrasaRio.Services.Constants;
using BrasaRio.Services.Exceptions;
using BrasaRio.Services.Models;
using BrasaRio.WebDavClient.Models;
using Serilog;


namespace BrasaRio.Services.Concrete
{
	/// <summary>
	/// This class provides services to access WebDav subscriptions system
	/// </summary>
	public class SubscriptionsService : BaseService, ISubscriptionsService
	{
		/// <summary>
		/// Composed with the method name to form the tracing and error scope, e.g.
		/// "SubscriptionsService.List".
		/// </summary>
		private const string ScopePrefix = "SubscriptionsService.{0}";
		private readonly WebDavHelper webDavHelper;


		/// <summary>
		/// Initializes a new instance of the <see cref="SubscriptionsService" /> class.
		/// </summary>
		/// <param name="webDavHelper">Instance of <see cref="WebDavHelper"/></param>
		/// <param name="context">Instance of <see cref="IContext"/> object</param>
		/// <param name="logger">Instance of <see cref="ILogger"/> object</param>
		public SubscriptionsService(WebDavHelper webDavHelper, IContext context, ILogger logger) : base(context, logger)
		{
			this.webDavHelper = webDavHelper;
		}


		/// <summary>
		/// Lists all events that client can subscribe on
		/// </summary>
		/// <returns>List of <see cref="NamedObjectDescriptor"/> that represents events that client can subscribe on</returns>
		public async Task<List<NamedObjectDescriptor>> List()
		{
			string scope = string.Format(ScopePrefix, "List");

			try
			{
				System.Diagnostics.Stopwatch stopwatch = null;
				if (IsTracingEnabled) stopwatch = TraceServiceCallStart(scope);

				WebDavClient.Models.Subscriptions.SubscriptionsResult subscriptionsResult = await webDavHelper.Client.ListSubscriptions();

				List<NamedObjectDescriptor> result;
				// A failed listing is not an error here: the caller gets an empty list rather than
				// an exception.
				if (!subscriptionsResult.Success)
				{
					result = new List<NamedObjectDescriptor>();
				}
				else
				{
					// Events whose type is None are left out, so only subscribable events are
					// offered to the client.
					result = subscriptionsResult.Subscriptions
					                            .Where(s => s.SubscriptionType != WebDavClient.Models.Subscriptions.SubscriptionType.None)
					                            .Select(s => new NamedObjectDescriptor { Path = new DavPath(s.Path), Name = s.Name })
					                            .ToList();
				}

				if (IsTracingEnabled) TraceServiceCallEnd(stopwatch, scope);

				return result;
			}
			catch (ServiceException)
			{
				throw; // Do not catch our own exceptions
			}
			catch (Exception e)
			{
				HandleException(scope, e);
				// Reached only if HandleException returns without throwing; callers would then see
				// null, not an empty list.
				return null; // To make compiler and code analyzer happy
			}
		}


		/// <summary>
		/// Loads user's subscription for specified object
		/// </summary>
		/// <param name="objectDescriptor">Instance of <see cref="ObjectDescriptor"/> object</param>
		/// <returns>User's subscription for the object</returns>
		public async Task<SubscriptionType> Load(ObjectDescriptor objectDescriptor)
		{
			if (objectDescriptor == null)
			{
				throw new ArgumentNullException(nameof(objectDescriptor));
			}

			string scope = string.Format(ScopePrefix, "Load");

			try
			{
				System.Diagnostics.Stopwatch stopwatch = null;
				if (IsTracingEnabled) stopwatch = TraceServiceCallStart(scope, $"Load subscriptions for {objectDescriptor.Path}");

				SubscriptionType subscriptionType = SubscriptionType.None;

				var findResult = await webDavHelper.Client.PropertyFind(objectDescriptor.Path, Depth.CurrentOnly, new List<PropertyToFind>
				{
					PropertiesToFind.EmailNotification
				});

				// Unlike List, a failed property lookup is reported as an error rather than
				// treated as "not subscribed".
				if (!findResult.Success) ThrowPropertiesFindException(findResult.ErrorCode, objectDescriptor.Path.ToString());

				// ReSharper disable once PossibleNullReferenceException
				FoundObject propertiesObject = findResult.FoundObjects.FirstOrDefault(o => o.Path == objectDescriptor.Path);

				// The server may return other objects than the one asked for; only an exact path
				// match is used, otherwise the result stays None.
				if (propertiesObject != null) subscriptionType = SubscriptionTypeHelper.GetSubscriptionType(propertiesObject);

				if (IsTracingEnabled) TraceServiceCallEnd(stopwatch, scope);

				return subscriptionType;
			}
			catch (ServiceException)
			{
				throw; // Do not catch our own exceptions
			}
			catch (Exception e)
			{
				HandleException(scope, e);
				// Reached only if HandleException returns without throwing.
				return SubscriptionType.None; // To make compiler and code analyzer happy
			}
		}


		/// <summary>
		/// Saves changes to user's subscriptions
		/// </summary>
		/// <param name="subscriptions">List of <see cref="Subscription"/> to save</param>
		/// <returns>Task that represents asynchronous execution of the method</returns>
		public async Task Save(List<Subscription> subscriptions)
		{
			if (subscriptions == null)
			{
				throw new ArgumentNullException(nameof(subscriptions));
			}

			string scope = string.Format(ScopePrefix, "Save");

			try
			{
				System.Diagnostics.Stopwatch stopwatch = null;
				if (IsTracingEnabled) stopwatch = TraceServiceCallStart(scope);

				// All patches are started at once, one request per subscription; an empty list
				// sends nothing and succeeds.
				var propertyPatchTasks = subscriptions
				                         .Select(s => webDavHelper.Client.PropertyPatch(
					                                 s.ObjectDescriptor.Path,
					                                 new List<PropertyToUpdate>
					                                 {
						                                 new PropertyToUpdate
						                                 {
							                                 Name = "EmailNotification",
							                                 Namespace = "BRASARIO:",
							                                 Remove = false,
							                                 Value = ((int)s.SubscriptionType)
						                                 }
					                                 })).ToList();

				// All requests are awaited before any result is checked, so every save is
				// attempted even when some fail.
				await Task.WhenAll(propertyPatchTasks);

				// Any single failed save fails the whole call, but saves that succeeded are not
				// rolled back.
				if (propertyPatchTasks.Any(t => !t.Result.Success)) throw new ServiceException("Could not (un)subscribe", ServiceExceptionKind.GeneralWebDavError);

				// Tracing ends only on success; a failure skips it and leaves the stopwatch
				// unused.
				if (IsTracingEnabled) TraceServiceCallEnd(stopwatch, scope);
			}
			catch (ServiceException)
			{
				throw; // Do not catch our own exceptions
			}
			catch (Exception e)
			{
				HandleException(scope, e);
			}
		}
	}
}
