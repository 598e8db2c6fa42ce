/*
 * Runs one UNO request against LibreOffice and returns a dictionary describing it. Each Execute
 * opens a fresh session and may first check that the application's current document still has an
 * expected identity. It then branches on the operation: a dispatch command goes through
 * DispatchHelper, and a method invocation or a property get or set first walks the request's
 * object path from a named root. The result is tagged with the document id when one can be read,
 * and the session is disposed whether the call returns or throws.
 */
using System;
using System.Collections.Generic;
using ralroto.Models.LibreOffice;

namespace ralroto.Services.LibreOffice
{
    internal sealed class LibreOfficeUnoBridge
    {
        private readonly ILibreOfficeUnoSessionFactory sessionFactory;
        private readonly UnoLateBoundInvoker invoker;

        /// <summary>
        /// The public constructor shares a single invoker between the session factory and the
        /// bridge.
        /// </summary>
        public LibreOfficeUnoBridge()
            : this(new UnoLateBoundInvoker())
        {
        }

        private LibreOfficeUnoBridge(UnoLateBoundInvoker invoker)
            : this(new LibreOfficeUnoSessionFactory(invoker), invoker)
        {
        }

        internal LibreOfficeUnoBridge(
            ILibreOfficeUnoSessionFactory sessionFactory,
            UnoLateBoundInvoker invoker)
        {
            this.sessionFactory = sessionFactory ?? throw new ArgumentNullException(nameof(sessionFactory));
            this.invoker = invoker ?? throw new ArgumentNullException(nameof(invoker));
        }

        public LibreOfficeUnoExecutionResult Execute(LibreOfficeUnoRequest request)
        {
            return Execute(request, "");
        }

        /// <summary>
        /// expectedDocumentId ties execution to a document key obtained earlier, such as a
        /// LibreOfficePermissionTarget key. An empty or whitespace value skips the check.
        /// </summary>
        internal LibreOfficeUnoExecutionResult Execute(
            LibreOfficeUnoRequest request,
            string expectedDocumentId)
        {
            if (request == null) {
                throw new ArgumentNullException(nameof(request));
            }

            using (var session = sessionFactory.Create()) {
                // Validation runs before any operation, so a changed document aborts the request
                // before it has any effect.
                ValidateExpectedDocument(session, request.Application, expectedDocumentId);
                var converter = new UnoArgumentConverter(session, invoker);
                var serializer = new UnoResultSerializer(invoker);
                var data = ExecuteOperation(request, session, converter, serializer);
                // Identity is read after the operation, so after a load or create it reflects
                // whatever document the session now finds for the application.
                var document = LibreOfficeDocumentIdentityReader.TryGet(
                    session,
                    request.Application,
                    invoker);
                if (document != null) {
                    // DocumentId below carries the same key and stays empty when no identity could
                    // be read.
                    data["document_id"] = document.Key;
                }

                return new LibreOfficeUnoExecutionResult(data, document?.Key ?? "");
            }
        }

        private void ValidateExpectedDocument(
            ILibreOfficeUnoSession session,
            LibreOfficeApplicationKind application,
            string expectedDocumentId)
        {
            if (string.IsNullOrWhiteSpace(expectedDocumentId)) {
                return;
            }

            var document = LibreOfficeDocumentIdentityReader.Get(session, application, invoker);
            // This compares keys like "runtime:42" ordinally. A document without a RuntimeUID
            // makes Get throw before this point, which also aborts the request.
            if (string.Equals(document.Key, expectedDocumentId, StringComparison.Ordinal)) {
                return;
            }

            throw new LibreOfficeUnoException(
                "The active LibreOffice document changed. Review the request and try again.");
        }

        private Dictionary<string, object> ExecuteOperation(
            LibreOfficeUnoRequest request,
            ILibreOfficeUnoSession session,
            UnoArgumentConverter converter,
            UnoResultSerializer serializer)
        {
            var result = CreateBaseResult(request);
            // Operations other than Dispatch and Invoke fall through to the property path, which
            // treats anything except GetProperty as a set.
            if (request.Operation == LibreOfficeUnoOperation.Dispatch) {
                result["value"] = serializer.Serialize(ExecuteDispatch(request, session, converter));
                return result;
            }

            if (request.Operation == LibreOfficeUnoOperation.Invoke) {
                ExecuteInvocation(request, session, converter, serializer, result);
                return result;
            }

            ExecutePropertyOperation(request, session, converter, serializer, result);
            return result;
        }

        private object ExecuteDispatch(
            LibreOfficeUnoRequest request,
            ILibreOfficeUnoSession session,
            UnoArgumentConverter converter)
        {
            // Without an object path the dispatch goes to the frame of the application's document;
            // with one, the resolved object is used as the dispatch provider.
            var dispatchProvider = request.ObjectPath == null
                ? GetDefaultDispatchProvider(session, request.Application)
                : ResolvePath(session, request, converter);
            var helper = session.CreateService("com.sun.star.frame.DispatchHelper");
            var dispatchArguments = converter.ConvertDispatchArguments(request.Arguments);
            // executeDispatch receives the provider, the command URL, an empty target frame name,
            // search flags of 0, and the converted property values.
            return invoker.Invoke(helper, "executeDispatch", dispatchProvider,
                request.Command, "", 0, dispatchArguments);
        }

        private void ExecuteInvocation(
            LibreOfficeUnoRequest request,
            ILibreOfficeUnoSession session,
            UnoArgumentConverter converter,
            UnoResultSerializer serializer,
            IDictionary<string, object> result)
        {
            var target = ResolvePath(session, request, converter);
            var arguments = converter.ConvertInvocationArguments(request.Arguments);
            // Out-parameter holders from the converter travel inside arguments.Values and are read
            // back after the call.
            var value = invoker.Invoke(target, request.Method, arguments.Values);
            result["value"] = serializer.Serialize(value);
            // The out_arguments entry appears only when the method had out parameters.
            if (arguments.Outputs.Count > 0) {
                result["out_arguments"] = converter.GetOutputValues(arguments.Outputs, serializer);
            }
        }

        private void ExecutePropertyOperation(
            LibreOfficeUnoRequest request,
            ILibreOfficeUnoSession session,
            UnoArgumentConverter converter,
            UnoResultSerializer serializer,
            IDictionary<string, object> result)
        {
            var target = ResolvePath(session, request, converter);
            if (request.Operation == LibreOfficeUnoOperation.GetProperty) {
                result["value"] = serializer.Serialize(
                    invoker.GetProperty(target, request.Property));
                return;
            }

            // A set still writes a null "value", so every result has that entry.
            var value = converter.ConvertValue(request.Value);
            invoker.SetProperty(target, request.Property, value);
            result["value"] = null;
        }

        private object ResolvePath(
            ILibreOfficeUnoSession session,
            LibreOfficeUnoRequest request,
            UnoArgumentConverter converter)
        {
            // Each step works on the previous step's result. For example, root "desktop", then
            // method getCurrentComponent, then property Text.
            var current = session.GetRoot(request.ObjectPath.Root, request.Application);
            foreach (var step in request.ObjectPath.Steps) {
                current = ResolveStep(current, step, converter);
                // Stopping here reports which stage failed, before the next step would run on a
                // null target.
                if (current == null) {
                    throw new LibreOfficeUnoException("UNO object_path resolved to null.");
                }
            }

            return current;
        }

        private object ResolveStep(
            object current,
            LibreOfficeUnoPathStep step,
            UnoArgumentConverter converter)
        {
            // Any step type other than "property" or "index" is treated as a method call.
            if (step.Type == "property") {
                return invoker.GetProperty(current, step.Name);
            }

            if (step.Type == "index") {
                return invoker.GetIndex(current, step.Index);
            }

            var arguments = converter.ConvertInvocationArguments(step.Arguments);
            // Out values from intermediate methods would be lost, because only each step's return
            // value is carried forward.
            if (arguments.Outputs.Count > 0) {
                throw new LibreOfficeUnoException(
                    "UNO path methods cannot use out parameters.");
            }

            return invoker.Invoke(current, step.Name, arguments.Values);
        }

        private object GetDefaultDispatchProvider(
            ILibreOfficeUnoSession session,
            LibreOfficeApplicationKind application)
        {
            var document = session.GetDocument(application);
            var controller = invoker.Invoke(document, "getCurrentController");
            var frame = invoker.Invoke(controller, "getFrame");
            if (frame == null) {
                throw new LibreOfficeUnoException(
                    "LibreOffice document frame is unavailable.");
            }
            return frame;
        }

        private static Dictionary<string, object> CreateBaseResult(LibreOfficeUnoRequest request)
        {
            // Any application kind other than Writer is reported as "calc".
            var result = new Dictionary<string, object> {
                { "application", request.Application == LibreOfficeApplicationKind.Writer ? "writer" : "calc" },
                { "operation", GetOperationCode(request.Operation) }
            };
            // Command, Method and Property must be non-null here, since their Length is read;
            // empty ones are left out of the result.
            if (request.Command.Length > 0) {
                result["command"] = request.Command;
            }
            if (request.Method.Length > 0) {
                result["method"] = request.Method;
            }
            if (request.Property.Length > 0) {
                result["property"] = request.Property;
            }
            return result;
        }

        private static string GetOperationCode(LibreOfficeUnoOperation operation)
        {
            if (operation == LibreOfficeUnoOperation.Dispatch) {
                return "dispatch";
            }
            if (operation == LibreOfficeUnoOperation.Invoke) {
                return "invoke";
            }
            // Any operation other than the three named ones maps to "set_property".
            return operation == LibreOfficeUnoOperation.GetProperty
                ? "get_property"
                : "set_property";
        }
    }

    internal sealed class LibreOfficeUnoExecutionResult
    {
        /// <summary>
        /// Null arguments become an empty dictionary and an empty id, so callers never see null.
        /// </summary>
        public LibreOfficeUnoExecutionResult(
            Dictionary<string, object> data,
            string documentId)
        {
            Data = data ?? new Dictionary<string, object>();
            DocumentId = documentId ?? "";
        }

        public Dictionary<string, object> Data { get; private set; }
        public string DocumentId { get; private set; }
    }
}
