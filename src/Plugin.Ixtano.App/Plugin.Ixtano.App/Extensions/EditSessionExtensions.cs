/*
 * Submits an edit session with the plugin's shared credentials, using the given operation service
 * or, when none is passed, the global one.
 */
using Resto.Front.Api;
using Resto.Front.Api.Editors;

namespace Plugin.Ixtano.App.Extensions;

public static class EditSessionExtensions
{
	public static ISubmittedEntities SubmitChanges(this IEditSession editSession, IOperationService operationService = null)
	{
		return (operationService ?? PluginContext.Operations).SubmitChanges(PluginContext.Credentials, editSession);
	}
}
