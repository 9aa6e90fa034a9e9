/*
 * Serves the recent-documents list by delegating to RecentDocumentsHelper and wrapping each call
 * in optional tracing and shared exception handling from BaseService. Every method builds a scope
 * name and starts a stopwatch only when tracing is enabled. It then calls the helper and closes
 * the trace with that stopwatch. List and Refresh return the helper's list, while Add returns
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Serilog;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Concrete.Internal;
using BrasaRio.Services.Exceptions;
using BrasaRio.Services.Models;

namespace BrasaRio.Services.Concrete
{
    public class RecentDocumentsService : BaseService, IRecentDocumentsService
    {
        /// <summary>
        /// Each method fills {0} with its own name, e.g. "RecentDocumentsService.List", and uses
        /// the result as the trace and error scope.
        /// </summary>
        private const string ScopePrefix = "RecentDocumentsService.{0}";
        private readonly RecentDocumentsHelper recentDocumentsHelper;

        public RecentDocumentsService(IContext context,
            ILogger logger,
            RecentDocumentsHelper recentDocumentsHelper
            )
            : base(context, logger)
        {
            this.recentDocumentsHelper = recentDocumentsHelper;
        }

        public async Task<List<ObjectListItem>> List()
        {
            var scope = string.Format(ScopePrefix, "List");
            try
            {
                // The stopwatch stays null when tracing is off; TraceServiceCallEnd is reached
                // only under the same check.
                Stopwatch stopwatch = null;
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope);
                }

                var ret = await recentDocumentsHelper.List();

                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(stopwatch, scope);
                }
                return ret;
            }
            catch (Exception e)
            {
                HandleException(scope, e);
                // When HandleException returns, callers receive null instead of a list, so they
                // must handle a null result.
                return null;
            }
        }

        public async Task<List<ObjectListItem>> Refresh(List<ObjectDescriptor> changedObjects)
        {
            var scope = string.Format(ScopePrefix, "Refresh");
            try
            {
                Stopwatch stopwatch = null;
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope);
                }

                // Refresh reuses the helper's List overload, passing the changed descriptors
                // rather than a separate refresh path.
                var ret = await recentDocumentsHelper.List(changedObjects);

                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(stopwatch, scope);
                }
                return ret;
            }
            catch (Exception e)
            {
                HandleException(scope, e);
                return null;
            }
        }

        public async Task Add(List<ObjectDescriptor> objectsToAdd, IProgress progress)
        {
            // This check sits outside the try, so ArgumentNullException reaches the caller instead
            // of HandleException.
            if (objectsToAdd == null)
            {
                throw new ArgumentNullException(nameof(objectsToAdd));
            }

            var scope = string.Format(ScopePrefix, "Add");
            try
            {
                Stopwatch stopwatch = null;
                if (IsTracingEnabled)
                {
                    // string.Join formats each descriptor through its ToString, which decides how
                    // objects appear in the trace.
                    stopwatch = TraceServiceCallStart(scope, $"Add objects '{string.Join(",", objectsToAdd)}' to recent documents");
                }

                recentDocumentsHelper.Add(objectsToAdd);

                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(stopwatch, scope);
                }
            }
            catch (ServiceException)
            {
                // ServiceException is rethrown with its original stack trace; only other exception
                // types go to HandleException.
                throw;
            }
            catch (Exception e)
            {
                HandleException(scope, e);
            }
        }
    }
}
