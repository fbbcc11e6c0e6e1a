// Does the host platform's part for the extension: loads the store, creates the extension's
// classes and serves the controller's routes on http://localhost:<port>/.
namespace CYVETIX.ChangeObjectValue.Example
{
    using CYVETIX.ChangeObjectValue.BizLogic;
    using CYVETIX.ChangeObjectValue.Services;
    using Matrix42.Common;
    using Matrix42.Persistence.Contracts;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Threading;
    using System.Web.Http;
    using System.Web.Http.Dependencies;
    using update4u.SPS.DataLayer;

    /// <summary>
    /// Starts the host example: <c>CYVETIX.ChangeObjectValue.Example.exe DATAFILE [PORT]</c>.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Loads the store from <paramref name="dataFile"/> and configures Web API with the
        /// controller's attribute routes and the extension's classes.
        /// </summary>
        public static HttpConfiguration Configure(string dataFile)
        {
            // The schema file from the program's Data folder is read before the data file, so the
            // data file may hold rows of the extension's classes; later changes are written back
            // to dataFile.
            DataStore.Load(dataFile, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "CYVETIXChangeObjectValue.xml"));
            var config = new HttpConfiguration();
            // The resolver builds the controller itself, and IncludeErrorDetailPolicy.Always puts
            // exception details into error responses.
            config.DependencyResolver = new HostResolver(new DataStoreDbProvider());
            config.IncludeErrorDetailPolicy = IncludeErrorDetailPolicy.Always;
            // EnsureInitialized completes the route setup here rather than on the first request.
            config.MapHttpAttributeRoutes();
            config.EnsureInitialized();
            return config;
        }

        public static void Main(string[] args)
        {
            // The port is the second argument, otherwise 5080; args[0] is required, so starting
            // without arguments throws IndexOutOfRangeException.
            var port = args.Length > 1 ? int.Parse(args[1]) : 5080;
            // HttpMessageInvoker hands each request straight into the Web API pipeline in this
            // process.
            var invoker = new HttpMessageInvoker(new HttpServer(Configure(args[0])));
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://localhost:{port}/");
            listener.Start();
            Console.WriteLine($"Serving on http://localhost:{port}/");
            // Requests are served one at a time; the loop only ends when the process ends or an
            // exception escapes.
            while (true)
            {
                var context = listener.GetContext();
                var request = new HttpRequestMessage(new HttpMethod(context.Request.HttpMethod), context.Request.Url)
                {
                    Content = new StreamContent(context.Request.InputStream),
                };
                // Headers refused as request headers, such as Content-Type, are tried as content
                // headers instead.
                foreach (var name in context.Request.Headers.AllKeys)
                {
                    if (!request.Headers.TryAddWithoutValidation(name, context.Request.Headers[name]))
                    {
                        request.Content.Headers.TryAddWithoutValidation(name, context.Request.Headers[name]);
                    }
                }
                // Blocking on Result keeps the loop single-threaded; a failure here ends Main.
                var response = invoker.SendAsync(request, CancellationToken.None).Result;
                context.Response.StatusCode = (int)response.StatusCode;
                // A response without content writes an empty body and leaves the content type
                // null.
                var body = response.Content?.ReadAsByteArrayAsync().Result ?? new byte[0];
                context.Response.ContentType = response.Content?.Headers.ContentType?.ToString();
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// Creates the controller with the extension's classes, and stands for the host's resolver.
        /// </summary>
        private class HostResolver : IDependencyResolver, Matrix42.Hosting.Contracts.IDependencyResolver
        {
            private readonly IDbProvider dbProvider;

            public HostResolver(IDbProvider dbProvider)
            {
                this.dbProvider = dbProvider;
            }

            /// <summary>
            /// Only the controller type is built, anew on each call, with a new builder and changer
            /// sharing the one provider; the resolver passes itself as the host's resolver. Any
            /// other type gives null, which lets Web API create it by default.
            /// </summary>
            public object GetService(Type serviceType)
            {
                return serviceType == typeof(ChangeObjectValueController)
                    ? new ChangeObjectValueController(
                        new WizardLayoutBuilder(this.dbProvider),
                        new MultiValueChanger(new ConsoleLog(), this.dbProvider),
                        this)
                    : null;
            }

            public IEnumerable<object> GetServices(Type serviceType)
            {
                return Enumerable.Empty<object>();
            }

            /// <summary>
            /// Every scope is the resolver itself and Dispose does nothing, so nothing is released
            /// per request.
            /// </summary>
            public IDependencyScope BeginScope()
            {
                return this;
            }

            public void Dispose()
            {
            }
        }
    }
}
