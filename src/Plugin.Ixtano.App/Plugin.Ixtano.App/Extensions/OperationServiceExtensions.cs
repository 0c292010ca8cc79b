/*
 * Wraps the host's operation service for on-screen messages, receipt printing and flagging a
 * delivery problem. The three message helpers share one pattern: they fill in a default timeout,
 * ignore a null service or blank text, label the message with a fixed sender, log it, and swallow
 * any display failure into the log. Printing goes through the default document printer and reports
 * failures as an error message instead of throwing. The delivery-problem helper sets both the
 * comment and the status in one edit session before submitting it.
 */
using Resto.Front.Api;
using Serilog;
using System;
using System.Xml.Linq;

namespace Plugin.Ixtano.App.Extensions;

public static class OperationServiceExtensions
{
	public static void AddErrorMessage(this IOperationService operationService, string message, TimeSpan? timeout = null)
	{
		try
		{
			// Errors stay on screen longest by default: 8 s here, against 4 s for warnings and 2 s
			// for notifications.
			timeout ??= TimeSpan.FromSeconds(8.0);
			if (operationService is null)
			{
				return;
			}
			if (string.IsNullOrWhiteSpace(message))
			{
				return;
			}
			operationService.AddErrorMessage(message, "Ixtano", timeout);
			Log.Information("Notification [ERROR] {Sender} {Timeout}: {Message}", "Ixtano", timeout, message);
		}
		catch (Exception ex)
		{
			Log.Error(ex, "Failed to display message {Message} on screen due to error: {ErrorMessage}", message, ex.Message);
		}
	}

	public static void AddNotificationMessage(this IOperationService operationService, string message, TimeSpan? timeout = null)
	{
		try
		{
			timeout ??= TimeSpan.FromSeconds(2.0);
			if (operationService is null)
			{
				return;
			}
			if (string.IsNullOrWhiteSpace(message))
			{
				return;
			}
			operationService.AddNotificationMessage(message, "Ixtano", timeout);
			Log.Information("Notification [INFO] {Sender} {Timeout}: {Message}", "Ixtano", timeout, message);
		}
		catch (Exception ex)
		{
			Log.Error(ex, "Failed to display message {Message} on screen due to error: {ErrorMessage}", message, ex.Message);
		}
	}

	public static void AddWarningMessage(this IOperationService operationService, string message, TimeSpan? timeout = null)
	{
		try
		{
			timeout ??= TimeSpan.FromSeconds(4.0);
			if (operationService is null)
			{
				return;
			}
			if (string.IsNullOrWhiteSpace(message))
			{
				return;
			}
			operationService.AddWarningMessage(message, "Ixtano", timeout);
			Log.Information("Notification [WARN] {Sender} {Timeout}: {Message}", "Ixtano", timeout, message);
		}
		catch (Exception ex)
		{
			Log.Error(ex, "Failed to display message {Message} on screen due to error: {ErrorMessage}", message, ex.Message);
		}
	}

	public static void Print(this IOperationService operationService, XElement element)
	{
		if (operationService is null)
		{
			throw new ArgumentNullException(nameof(operationService));
		}
		// The printer lookup sits outside the try, so a failure here propagates to the caller
		// rather than becoming an on-screen message.
		var printer = operationService.TryGetDocumentPrinter(null);
		try
		{
			var document = new Resto.Front.Api.Data.Print.Document
			{
				Markup = element
			};
			operationService.Print(printer, document);
			Log.Information("Document print: {Document}", document.Markup);
		}
		catch (Exception e)
		{
			Log.Error(e, e.Message);
			// Print failures are shown for 10 s, longer than the 8 s default for errors.
			operationService.AddErrorMessage("Печать чека не доступна из-за ошибки: " + e.Message, TimeSpan.FromSeconds(10.0));
		}
	}

	public static void Print(this IOperationService operationService, string text)
	{
		if (operationService is null)
		{
			throw new ArgumentNullException(nameof(operationService));
		}
		// Plain text is wrapped in two nested "left" elements to form the markup the document
		// expects.
		var element = new XElement("left", new XElement("left", text));
		operationService.Print(element);
	}

	public static void SetDeliveryProblem(this IOperationService operationService, string comment, Resto.Front.Api.Data.Orders.IOrder order)
	{
		if (operationService is null)
		{
			throw new ArgumentNullException(nameof(operationService));
		}
		var editSession = operationService.CreateEditSession();
		// The order is cast with "as", so a non-delivery order reaches the editor as null.
		editSession.ChangeDeliveryProblemComment(comment, order as Resto.Front.Api.Editors.Stubs.IDeliveryOrderStub);
		editSession.ChangeDeliveryProblemStatus(true, order as Resto.Front.Api.Editors.Stubs.IDeliveryOrderStub);
		operationService.SubmitChanges(PluginContext.Credentials, editSession);
	}
}
