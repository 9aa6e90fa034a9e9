using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Abstracts.Tags;
using BrasaRio.Services.Concrete.Internal.Tags;
using BrasaRio.Services.Exceptions;
using Serilog;


namespace BrasaRio.Services.Concrete
{
	/// <summary>
	/// This class provides services to access tags and tag groups
	/// </summary>
	public class TagsService : BaseService, ITagsService
	{
		/// <summary>
		/// Scope pattern that combines scope prefix for the class methods
		/// </summary>
		private const string ScopePrefix = "TagsService.{0}";
		/// <summary>
		/// Source of the tag and tag group data; this service only adds tracing and error handling
		/// around it.
		/// </summary>
		private readonly TagHelper tagHelper;


		/// <summary>
		/// Initializes a new instance of the <see cref="TagsService" /> class.
		/// </summary>
		/// <param name="context">Instance of <see cref="IContext"/> object</param>
		/// <param name="logger">Instance of <see cref="ILogger" /> object</param>
		/// <param name="tagHelper">Instance of <see cref="TagHelper"/> object</param>
		public TagsService(IContext context, ILogger logger, TagHelper tagHelper) : base(context, logger)
		{
			this.tagHelper = tagHelper;
		}


		/// <summary>
		/// Lists all tag groups
		/// </summary>
		/// <returns>List of all tag groups</returns>
		public async Task<List<ITagGroup>> AllGroups()
		{
			string scope = string.Format(ScopePrefix, "AllGroups");

			try
			{
				System.Diagnostics.Stopwatch stopwatch = null;
				if (IsTracingEnabled) stopwatch = TraceServiceCallStart(scope);

				var all = await tagHelper.AllGroups();

				if (IsTracingEnabled) TraceServiceCallEnd(stopwatch, scope);

				// OfType keeps only items that implement ITagGroup and drops nulls, so the result
				// may be shorter than what the helper returned.
				return all.OfType<ITagGroup>().ToList();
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
		/// Lists all tags
		/// </summary>
		/// <returns>List of all tags</returns>
		public async Task<List<ITag>> AllTags()
		{
			string scope = string.Format(ScopePrefix, "AllTags");

			try
			{
				System.Diagnostics.Stopwatch stopwatch = null;
				if (IsTracingEnabled) stopwatch = TraceServiceCallStart(scope);

				var all = await tagHelper.AllTags();

				if (IsTracingEnabled) TraceServiceCallEnd(stopwatch, scope);

				// OfType keeps only items that implement ITag and drops nulls.
				return all.OfType<ITag>().ToList();
			}
			catch (ServiceException)
			{
				throw; // Do not catch our own exceptions
			}
			catch (Exception e)
			{
				HandleException(scope, e);
				// Reached only if HandleException returns without throwing; callers would then see
				// null.
				return null; // To make compiler and code analyzer happy
			}
		}
	}
}
