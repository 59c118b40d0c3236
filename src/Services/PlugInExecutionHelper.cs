using log4net;
using Calsafen.RaySuite.Common.Localization.Localization;
using LorraVo.Core;
using LorraVo.Data;
using LorraVo.Data.Definition;
using LorraVo.Data.Definition.Element;
using LorraVo.Data.Definition.Plugin;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Calsafen.RaySuite.Common.Core.Services;

namespace LorraVo.Services
{
	public static class PlugInExecutionHelper
	{

		#region Fields

		private static readonly ILog Log = LogManager.GetLogger( typeof( PlugInExecutionHelper ) );

		#endregion

		#region Methods

		/// <summary>
		/// Run a list of function elements in the given order. If <paramref name="skipInteractive"/> is set to true,
		/// interactive functions at the start of the list are executed and all later interactive functions are skipped.
		/// If <paramref name="skipInteractive"/> is set to false, all functions are executed.
		/// </summary>
		/// <param name="list">A list of all checklist elements, containing objects to be executed as a key/value pair with its function that needs to be
		/// executed.</param>
		/// <param name="skipInteractive">Controls whether interactive functions that follow a non-interactive function are skipped.</param>
		/// <param name="job">Used to report progress if != null.</param>
		/// <returns>Returns a non-empty string if an error occurs. Also returns an error if a function returns true to HasError or HasException.
		/// The function FunctionCommunicationInfo.ErrorMessage and the exception message are combined and returned.</returns>
		public static string RunList( List<KeyValuePair<BaseElement, Func<string>>> list, bool skipInteractive,
			IJob job )
		{

			// Doing in progress
			double expectedRuntime = job != null ? 100.0 / GetExpectedRuntime( list ) : 0.0;
			// Scales milliseconds to percent, e.g. 400 ms in total gives 0.25 per ms, so a 200 ms
			// element adds 50. Without a job the factor stays 0.0 and the runtime is never summed.
			double progress = 0.0;

			// Cancel currently running command
			bool cancelled = false;
			if ( job != null )
				job.Cancelled += ( sender, args ) => cancelled = true;

			// Null or empty means success, which is also the result for an empty list.
			string error = null; // This variable holds the return value.

			// Generate a list with the leading interactive elements that are executed although interactive elements are skipped.
			var skipElements = new HashSet<BaseElement>();
			// Only leading interactive elements are whitelisted. Any interactive element after the
			// first non-interactive one is skipped.
			if ( skipInteractive )
				skipElements.AddAll( list.TakeWhile( NeedsUserInterAction ).Select( x => x.Key ).ToList() );

			// Execute functions
			int counter = list.Count;
			foreach ( var pair in list )
			{
				// On the last element the job switches to CancelOnClose, before the cancel check
				// and the skip checks run.
				if ( --counter < 1 && job != null )
					job.CancellingMode = CancellingMode.CancelOnClose;

				// Cancellation is only seen between elements, so a function that is already
				// running finishes.
				if ( cancelled )
					break;

				var element = pair.Key;
				var func = pair.Value;

				// Progress
				if ( job != null )
				{
					// Progress advances before the skip and visibility checks, so skipped and
					// invisible elements still count towards the total.
					progress += element.Function.ExpectedRuntime.ToMillis() * expectedRuntime;
					job.Progress = (int) progress;
				}

				// Should function be skipped?
				if ( skipInteractive && NeedsUserInterAction( pair ) && !skipElements.Contains( element ) )
					continue;

				// Invisible functions are not executed
				if ( !element.IsVisible )
					continue;

				// Reset element because new data will arrive
				element.Reset();

				// Execute
				var fci = element.Function;
				// This overwrites the error of earlier elements. The loop only continues while it
				// stays null or empty.
				error = func();

				// Has any error or exception? Quit
				if ( !error.IsNullOrEmpty() )
					break;

				// A non-empty string returned by the function takes precedence over the error
				// flags.
				if ( fci.HasError || fci.HasException )
				{
					error = fci.ErrorMessage + ( fci.Exception != null ? " Exception:" + fci.Exception.Message : string.Empty );
					break;
				}
			}

			// Log if error did happen
			if ( !error.IsNullOrEmpty() )
			{
				Log.ErrorFormat( "RunList failed with error: {0}", error );
			}

			// Return possible error. If null no error occured!
			return error;
		}

		/// <summary>
		/// Gets expected runtime in milliseconds of all elements.
		/// </summary>
		public static int GetExpectedRuntime( [NotNull, ItemNotNull] IEnumerable<KeyValuePair<BaseElement, Func<string>>> list )
		{
			return list.Sum( x => x.Key.Function.ExpectedRuntime.ToMillis() );
		}

		/// <summary>
		/// Gets if the element belonging to the <paramref name="pair"/> in the list has the ExpectedRuntime value of
		/// Interactive which indicates that it needs user interaction.
		/// </summary>
		/// <param name="pair">Function to check for its runtime property.</param>
		public static bool NeedsUserInterAction( [NotNull] KeyValuePair<BaseElement, Func<string>> pair )
		{
			return pair.Key.Function.ExpectedRuntime == ExpectedRuntime.Interactive;
		}

		/// <summary>
		/// Returns true if elements with ExpectedRuntime value of Interactive follow an element that is not interactive.
		/// </summary>
		public static bool RunNeedsTrailingInteraction( [NotNull] IEnumerable<KeyValuePair<BaseElement, Func<string>>> list )
		{
			// Skip the leading interactive elements and check whether any interactive element follows.
			return list.SkipWhile( NeedsUserInterAction ).Any( NeedsUserInterAction );
		}

		/// <summary>
		/// Check if function is ready to run.
		/// </summary>
		public static bool CanRunFunction( [NotNull] BaseElement baseElement )
		{
			if ( baseElement == null )
				throw new ArgumentNullException( "baseElement" );

			if ( !baseElement.HasPlugin )
				return false;

			// Only required parameters are checked. Parameter types other than Text and
			// ChecklistItem never block.
			foreach ( var c in baseElement.Function.Parameters.Where( x => !x.IsOptional ) )
			{
				if ( c.ParameterType == ParameterType.Text && c.Input.IsNullOrEmpty() )
					return false;

				if ( c.ParameterType == ParameterType.ChecklistItem && CheckItemNotReady( c, baseElement.Checklist ) )
					return false;
			}
			return true;
		}

		/// <summary>
		/// True if all functions can run in checklist.
		/// </summary>
		public static bool CanRunAll( [CanBeNull] Checklist checklist )
		{
			if ( checklist == null )
				return false;

			// Only checklist elements with function and visible can run
			var runableFunctions = checklist.AllElements.Where( x => x.HasPlugin && x.IsVisible ).ToList();

			// First must run and any other parameter for all elements
			return runableFunctions.Any() &&
				   CanRunFunction( runableFunctions.First() ) &&
				   runableFunctions.SelectMany( x => x.Function.Parameters ).All( x => x.IsOptional || !x.Input.IsNullOrEmpty() );
		}

		/// <summary>
		/// Check if checklist items is ready for execution
		/// </summary>
		/// <param name="parameter">Function parameter to check for is ready.</param>
		/// <param name="checklist">Checklist that contains the element that the parameter points to.</param>
		/// <returns>Returns true if checklist item for given parameters not "ready".</returns>
		private static bool CheckItemNotReady( [NotNull] FunctionParameter parameter, [NotNull] Checklist checklist )
		{
			if ( parameter == null )
				throw new ArgumentNullException( "parameter" );

			if ( checklist == null )
				throw new ArgumentNullException( "checklist" );

			// A Text parameter never points to an element, so it counts as not ready here.
			if ( parameter.ParameterType == ParameterType.Text )
				return true;

			// The parameter input holds the element id, and the first match is used.
			var element = checklist.AllElements.FirstOrDefault( x => x.ElementId == parameter.Input );

			// If element not found return true for cannot run this step
			if ( element == null )
			{
				Log.WarnFormat( LocalizationHelper.GetLocalizedString( "LorraVo", "LorraVo-0133" ), parameter.Input, checklist.ChecklistFile );
				return true;
			}

			bool ret;
			// An element is not ready when a checkpoint is still Void, no option is selected, or a
			// data field is empty. Other element types count as ready.
			switch ( element.Type )
			{
				case ElementType.Checkpoint:
					ret = ( (CheckpointElement) element ).Status == CheckpointState.Void;
					break;

				case ElementType.MultiOption:
					ret = ( (MultiOptionElement) element ).SelectedOption.IsNullOrEmpty();
					break;

				case ElementType.DataField:
					ret = ( (DataFieldElement) element ).Data.IsNullOrEmpty();
					break;

				default:
					ret = false;
					break;
			}

			return ret;
		}

		#endregion

	}
}
