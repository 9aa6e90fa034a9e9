/*
 * Handles the general preferences: defaults and loading go to PreferencesHelper, while saving
 * happens here. Save writes the object as indented JSON to the path PreferencesHelper supplies,
 * using IFileSystemHelper.SaveFile. It then stores the same object in the cache under
 * "preferences". Load and Save each start and end a trace when tracing is enabled. Any exception
 * goes to HandleException, and Load returns null in that case.
 */
namespace BrasaRio.Services.Concrete
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Text;
    using System.Threading.Tasks;
    using Abstracts;
    using Concrete.Internal;
    using Exceptions;
    using Models.Preferences;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using Utils;
    using WebDavClient.Models;
    using WebDavClient.Models.ErrorCodes;
    using Path = System.IO.Path;
    using ServiceException = Exceptions.ServiceException;

    /// <summary>
    /// Loads and saves the general preferences and keeps the cached copy under "preferences" in
    /// step with the saved file.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class PreferencesService : BaseService, IPreferencesService
    {
        private const string ScopePrefix = "PreferencesService.{0}";

        private readonly IFileSystemHelper fileHelper;

        private readonly PreferencesHelper preferencesHelper;

        private readonly ICacheHelper cacheHelper;

        public PreferencesService(IContext context, Serilog.ILogger logger, IFileSystemHelper fileHelper, PreferencesHelper preferencesHelper, ICacheHelper cacheHelper) : base(context, logger)
        {
            this.fileHelper = fileHelper;
            this.preferencesHelper = preferencesHelper;
            this.cacheHelper = cacheHelper;
        }

        /// <inheritdoc />
        public async Task<Models.Preferences.Preferences> Default()
        {
            // There is no tracing or exception handling here, so a failure in the helper reaches
            // the caller through the returned task.
            return await this.preferencesHelper.Default();
        }

        /// <inheritdoc />
        public async Task<Models.Preferences.Preferences> Load()
        {
            var scope = string.Format(ScopePrefix, nameof(this.Load));
            try
            {
                System.Diagnostics.Stopwatch stopWatch = null;
                if (this.IsTracingEnabled)
                {
                    stopWatch = this.TraceServiceCallStart(scope);
                }

                // If the helper throws, control jumps to the catch, so the end-of-call trace is
                // written only on success.
                var returnValue = await this.preferencesHelper.Load();
                if (this.IsTracingEnabled)
                {
                    this.TraceServiceCallEnd(stopWatch, scope);
                }

                return returnValue;
            }
            catch (Exception exception)
            {
                this.HandleException(scope, exception);

                // Null comes back only when HandleException returns without throwing, so callers
                // of Load must allow for a null result.
                return null;
            }
        }

        /// <inheritdoc />
        public Task Save(Models.Preferences.Preferences preferences)
        {
            var scope = string.Format(ScopePrefix, nameof(this.Save));

            try
            {
                System.Diagnostics.Stopwatch stopWatch = null;
                if (this.IsTracingEnabled)
                {
                    stopWatch = this.TraceServiceCallStart(scope);
                }

                // The path is resolved inside the try, so a failure here also goes to
                // HandleException, and nothing is written or cached.
                var filePath = this.preferencesHelper.GetPreferencesFilePath();

                using (var memoryStream = new MemoryStream())
                {
                    // The final true keeps the memory stream open after the writer is disposed, so
                    // it is still usable when SaveFile receives it.
                    using (JsonWriter writer = new JsonTextWriter(new StreamWriter(memoryStream, Encoding.UTF8, 65536, true)))
                    {
                        var jsonSerializer = new JsonSerializer { Formatting = Formatting.Indented };
                        // With this converter, enum values in the preferences are written as their
                        // names rather than their numbers.
                        jsonSerializer.Converters.Add(new StringEnumConverter());
                        // The writer is disposed at the end of this block, which flushes the JSON
                        // into the memory stream before SaveFile uses it.
                        jsonSerializer.Serialize(writer, preferences);
                    }

                    // The memory stream is disposed right after SaveFile returns, so SaveFile must
                    // finish using it before returning.
                    this.fileHelper.SaveFile(filePath, memoryStream, false);
                }

                // Cache is updated only after the file write returned, so a failed write leaves
                // the previous cached value.
                this.cacheHelper.Put("preferences", preferences);

                if (this.IsTracingEnabled)
                {
                    this.TraceServiceCallEnd(stopWatch, scope);
                }
            }
            catch (Exception exception)
            {
                // Serialization, file-write and cache errors all end here, and Save itself never
                // throws them to the caller.
                this.HandleException(scope, exception);
            }

            // Completes synchronously; failures are handled inside and never surface through the
            // returned task.
            return Task.FromResult(0);
        }
    }
}
