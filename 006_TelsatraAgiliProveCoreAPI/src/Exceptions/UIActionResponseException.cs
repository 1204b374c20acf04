/*
 * Wraps a UIActionResponse in an exception so that it can be thrown up the call stack. Every
 * constructor is private, so instances come only from the static Create methods. Each factory
 * except CreateEmpty fills a new UIActionResponse with one UIActionResponseType status and puts
 * its main payload in AddlInfo: a stack trace, UI name, extra info, UI definition or action text.
 * Each factory and each argument-taking constructor writes a trace line with its arguments through
 * the shared static logger. The exception Message is the error message for most kinds, the base
 * default for CustomUI and the literal RunAction for run actions.
 */
using log4net;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Models;
using System;
using System.Reflection;
using Telsatra.Analyzer.Log;

namespace Telsatra.AgiliProve.Core.API.Exceptions {
    [AnalyzeLogging]
    public class UIActionResponseException : Exception {
        /// <summary>
        /// One logger for the class, named by its full type name and shared by all factories and
        /// constructors.
        /// </summary>
        static ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);

        /// <summary>
        /// Callers read the response from this field. After CreateEmpty it stays null until a
        /// caller assigns it.
        /// </summary>
        public IUIActionResponse UIActionResponse;

        /// <summary>
        /// Used only by CreateEmpty. It leaves UIActionResponse null and the base default message.
        /// </summary>
        private UIActionResponseException() {
        }

        /// <summary>
        /// With no message argument, Message falls back to the base Exception default text. Only
        /// CreateCustomUI uses this constructor.
        /// </summary>
        private UIActionResponseException(IUIActionResponse uiActionResponse) {
            _logger.Trace("<constructor>UIActionResponseException::uiActionResponse(" + Log4NetExtensions.LogParam(uiActionResponse) + ")");
            UIActionResponse = uiActionResponse;
        }

        private UIActionResponseException(IUIActionResponse uiActionResponse, string message) : base(message) {
            _logger.Trace("<constructor>UIActionResponseException::uiActionResponse(" + Log4NetExtensions.LogParam(uiActionResponse) + ")  message(" + Log4NetExtensions.LogParam(message) + ")");
            UIActionResponse = uiActionResponse;
        }

        private UIActionResponseException(IUIActionResponse uiActionResponse, string message, Exception inner) : base(message, inner) {
            _logger.Trace("<constructor>UIActionResponseException::uiActionResponse(" + Log4NetExtensions.LogParam(uiActionResponse) + ")  message(" + Log4NetExtensions.LogParam(message) + ")  inner(" + Log4NetExtensions.LogParam(inner) + ")");
            UIActionResponse = uiActionResponse;
        }

        /// <summary>
        /// The stack trace the caller supplies goes into AddlInfo, because the exception's own
        /// StackTrace is filled only when it is thrown. errorMessage also becomes the exception
        /// Message.
        /// </summary>
        public static UIActionResponseException CreateUnhandled(string name, string errorMessage, string errorDetails, string stackTrace) {
            _logger.Trace("CreateUnhandled::name(" + Log4NetExtensions.LogParam(name) + ")  errorMessage(" + Log4NetExtensions.LogParam(errorMessage) + ")  errorDetails(" + Log4NetExtensions.LogParam(errorDetails) + ")  stackTrace(" + Log4NetExtensions.LogParam(stackTrace) + ")");
            var uiActionResponse = new UIActionResponse() {
                Status = UIActionResponseType.UnhandledException,
                Name = name,
                ErrorMessage = errorMessage,
                ErrorDetails = errorDetails,
                AddlInfo = stackTrace
            };
            return new UIActionResponseException(uiActionResponse, errorMessage);
        }

        /// <summary>
        /// Only Status and AddlInfo are assigned. Name and the error fields are left unset.
        /// </summary>
        public static UIActionResponseException CreateCustomUI(string uiName) {
            _logger.Trace("CreateCustomUI::uiName(" + Log4NetExtensions.LogParam(uiName) + ")");
            var uiActionResponse = new UIActionResponse() {
                Status = UIActionResponseType.CustomUI,
                AddlInfo = uiName
            };
            return new UIActionResponseException(uiActionResponse);
        }

        /// <summary>
        /// This factory and CreateFailedSilent are the only two that keep an inner exception. Both
        /// default the optional strings to empty and inner to null.
        /// </summary>
        public static UIActionResponseException CreateFailedShowMessage(string name, string errorMessage, string errorDetails = "", string addlInfo = "", Exception inner = null) {
            _logger.Trace("CreateFailedShowMessage::name(" + Log4NetExtensions.LogParam(name) + ")  errorMessage(" + Log4NetExtensions.LogParam(errorMessage) + ")  errorDetails(" + Log4NetExtensions.LogParam(errorDetails) + ")  addlInfo(" + Log4NetExtensions.LogParam(addlInfo) + ")  inner(" + Log4NetExtensions.LogParam(inner) + ")");
            var uiActionResponse = new UIActionResponse() {
                Status = UIActionResponseType.FailedShowMessage,
                Name = name,
                ErrorMessage = errorMessage,
                ErrorDetails = errorDetails,
                AddlInfo = addlInfo
            };
            return new UIActionResponseException(uiActionResponse, errorMessage, inner);
        }

        /// <summary>
        /// Differs from CreateFailedShowMessage only in status. Every argument is optional, so a
        /// call with no arguments gives empty strings throughout and an empty Message.
        /// </summary>
        public static UIActionResponseException CreateFailedSilent(string name = "", string errorMessage = "", string errorDetails = "", string addlInfo = "", Exception inner = null) {
            _logger.Trace("CreateFailedSilent::name(" + Log4NetExtensions.LogParam(name) + ")  errorMessage(" + Log4NetExtensions.LogParam(errorMessage) + ")  errorDetails(" + Log4NetExtensions.LogParam(errorDetails) + ")  addlInfo(" + Log4NetExtensions.LogParam(addlInfo) + ")  inner(" + Log4NetExtensions.LogParam(inner) + ")");
            var uiActionResponse = new UIActionResponse() {
                Status = UIActionResponseType.FailedSilent,
                Name = name,
                ErrorMessage = errorMessage,
                ErrorDetails = errorDetails,
                AddlInfo = addlInfo
            };
            return new UIActionResponseException(uiActionResponse, errorMessage, inner);
        }

        /// <summary>
        /// The UI definition goes into AddlInfo and Name is left unset. The error message, possibly
        /// empty, becomes Message.
        /// </summary>
        public static UIActionResponseException CreateNeedsInfoUI(string uiDefinition, string errorMessage = "", string errorDetails = "") {
            _logger.Trace("CreateNeedsInfoUI::uiDefinition(" + Log4NetExtensions.LogParam(uiDefinition) + ")  errorMessage(" + Log4NetExtensions.LogParam(errorMessage) + ")  errorDetails(" + Log4NetExtensions.LogParam(errorDetails) + ")");
            var uiActionResponse = new UIActionResponse() {
                Status = UIActionResponseType.NeedsInfoUI,
                ErrorMessage = errorMessage,
                ErrorDetails = errorDetails,
                AddlInfo = uiDefinition
            };
            return new UIActionResponseException(uiActionResponse, errorMessage);
        }

        /// <summary>
        /// The action text goes into AddlInfo, while Message is always the fixed word RunAction and
        /// does not say which action.
        /// </summary>
        public static UIActionResponseException CreateRunAction(string runAction) {
            _logger.Trace("CreateRunAction::runAction(" + Log4NetExtensions.LogParam(runAction) + ")");
            var uiActionResponse = new UIActionResponse() {
                Status = UIActionResponseType.RunAction,
                AddlInfo = runAction
            };
            return new UIActionResponseException(uiActionResponse, "RunAction");
        }

        /// <summary>
        /// Empty UIActionResponesException to be filled later
        /// </summary>
        public static UIActionResponseException CreateEmpty() {
            _logger.Trace("CreateEmpty::");

            // The caller must assign UIActionResponse before anything reads it, because this
            // instance starts with it null.
            return new UIActionResponseException();
        }
    }
}
