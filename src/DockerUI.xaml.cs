using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Circular.CorelDraw.Core;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;

namespace Circular.CorelDraw
{
    /// <summary>
    /// El docker: una WebView2 que muestra el panel y le habla a CorelDRAW a
    /// través de CorelAdapter.
    /// </summary>
    public partial class DockerUI : UserControl
    {
#if DEBUG
        private const bool IsDebugBuild = true;
#else
        private const bool IsDebugBuild = false;
#endif

        private readonly Corel.CorelAdapter _corel;
        private readonly RequestQueue _requests = new RequestQueue();
        private WebView2 _web;
        private DispatcherTimer _watch;
        private string _lastSignature;

        // WebView2Loader.dll está junto al add-on. Windows da la búsqueda de
        // DLLs a Corel y el loader termina sin decir dónde está.
        private static readonly string AddonDir = Path.GetDirectoryName(typeof(DockerUI).Assembly.Location);

        // Watcher de documento: polea la firma del documento activo a esta
        // cadencia y dispara documentChanged solo cuando cambia.
        private static readonly TimeSpan WatchInterval = TimeSpan.FromMilliseconds(1500);

        [DllImport("kernel32", EntryPoint = "LoadLibrary", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr LoadLibrary(string path);

        static DockerUI()
        {
            // El probing automático busca en la carpeta del Corel, no en la
            // del add-on.
            AppDomain.CurrentDomain.AssemblyResolve += (_, args) =>
            {
                var name = new AssemblyName(args.Name).Name;
                var inAddonDir = Path.Combine(AddonDir, name + ".dll");
                return File.Exists(inAddonDir) ? Assembly.LoadFrom(inAddonDir) : null;
            };
        }

        public DockerUI(object app)
        {
            InitializeComponent();
            _corel = new Corel.CorelAdapter((global::Corel.Interop.VGCore.Application)app);

            Loaded += async (_, __) =>
            {
                if (_web != null) return;
                try { await StartWebView(); }
                catch (Exception e)
                {
                    Status.Text = "Para usar Circular hace falta Microsoft Edge WebView2 Runtime. " +
                                  "Descargalo de microsoft.com/edge/webview2 y volvé a abrir CorelDRAW.\n\n(" + e.Message + ")";
                }
            };
        }

        // User data folder en AppData: el install directory es de solo lectura.
        private async Task StartWebView()
        {
            var loaderDll = Path.Combine(AddonDir, "WebView2Loader.dll");
            if (File.Exists(loaderDll)) LoadLibrary(loaderDll);

            var userData = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Circular", "CorelDRAW", "WebView2");
            Directory.CreateDirectory(userData);

            var env = await CoreWebView2Environment.CreateAsync(null, userData, null);

            _web = new WebView2();
            Root.Children.Clear();
            Root.Children.Add(_web);
            await _web.EnsureCoreWebView2Async(env);

            var core = _web.CoreWebView2;
            // DevTools del webview, cerrados salvo en build de debug o con la
            // variable de entorno CIRCULAR_COREL_DEVTOOLS=1 en el lanzamiento.
            // AreBrowserAcceleratorKeysEnabled es el interruptor de F12/Ctrl+Shift+I.
            var devTools = PanelSecurity.DevToolsEnabled(
                IsDebugBuild,
                Environment.GetEnvironmentVariable(PanelSecurity.DevToolsVariable));
            core.Settings.AreDevToolsEnabled = devTools;
            core.Settings.AreBrowserAcceleratorKeysEnabled = devTools;
            core.Settings.IsStatusBarEnabled = false;
            core.NavigationStarting += (_, args) =>
            {
                if (!PanelSecurity.IsPanelUrl(args.Uri)) args.Cancel = true;
            };
            core.NewWindowRequested += (_, args) =>
            {
                args.Handled = true;
                OpenExternal(args.Uri);
            };
            core.SetVirtualHostNameToFolderMapping(
                PanelSecurity.PanelHost, Path.Combine(AddonDir, "client"),
                CoreWebView2HostResourceAccessKind.Deny);
            core.WebMessageReceived += OnMessage;
            core.Navigate(PanelSecurity.PanelStartUrl);

            StartWatching();
        }

        // Detección de cambio de documento: poll de la firma barata, no de los
        // thumbnails. Gateado mientras el panel no esté visible: CorelDRAW deja
        // varios dockers abiertos a la vez y los que están en otro tab o ventana
        // no encuestan. Se reanuda al volver a verse.
        private void StartWatching()
        {
            _watch = new DispatcherTimer(DispatcherPriority.Background) { Interval = WatchInterval };
            _watch.Tick += (_, __) =>
            {
                // Suspenderse mientras corre el bridge: al terminar queda una
                // firma vieja y se dispara un evento espurio.
                if (_requests.Busy || _web?.CoreWebView2 == null || !IsVisible) return;
                string signature;
                try { signature = _corel.GetActiveDocumentSignature(); }
                catch (Exception) { return; }
                if (signature == _lastSignature) return;
                var previous = _lastSignature;
                _lastSignature = signature;
                if (previous == null) return; // encuesta inicial, no un cambio
                try { _web.CoreWebView2.PostWebMessageAsJson(BridgeMessage.SerializeEvent("documentChanged")); }
                catch (Exception) { /* panel cerrado */ }
            };
            _watch.Start();
            Unloaded += (_, __) => _watch.Stop();
            Loaded += (_, __) => _watch.Start();
        }

        private void OnMessage(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            if (!PanelSecurity.IsPanelUrl(e.Source)) return;
            BridgeRequest request;
            try { request = BridgeMessage.Parse(e.WebMessageAsJson); }
            catch (FormatException) { return; }

            // Serializa también contra la encuesta del watcher.
            Dispatcher.BeginInvoke(
                (Action)(() => _requests.Run(() => Handle(request))),
                DispatcherPriority.Background);
        }

        private void Handle(BridgeRequest request)
        {
            BridgeResponse response;
            try
            {
                response = BridgeResponse.Success(request.Id, Dispatch(request));
            }
            catch (Exception ex)
            {
                var inner = ex is TargetInvocationException && ex.InnerException != null
                    ? ex.InnerException : ex;
                response = BridgeResponse.Failure(request.Id, inner.Message,
                    (inner as HostException)?.Code);
            }
            try { _web?.CoreWebView2?.PostWebMessageAsJson(BridgeMessage.Serialize(response)); }
            catch (Exception) { /* panel cerrado en medio del pedido */ }
        }

        private static bool OpenExternal(string url)
        {
            if (!PanelSecurity.IsExternalUrlAllowed(url)) return false;
            _ = Task.Run(() => Process.Start(
                new ProcessStartInfo(url) { UseShellExecute = true }));
            return true;
        }

        private static string ReadOptionalString(JsonElement p, string name)
        {
            JsonElement value;
            return p.TryGetProperty(name, out value) && value.ValueKind == JsonValueKind.String
                ? value.GetString() : null;
        }

        private static int[] ReadIndexes(JsonElement p)
        {
            JsonElement node;
            if (!p.TryGetProperty("indexes", out node) || node.ValueKind != JsonValueKind.Array)
                return null;
            var list = new List<int>();
            foreach (var item in node.EnumerateArray())
            {
                int n;
                if (item.ValueKind == JsonValueKind.Number && item.TryGetInt32(out n))
                    list.Add(n);
            }
            return list.ToArray();
        }

        // Catálogo de métodos del bridge. Devuelve un objeto anónimo que el
        // bridge serializa a camelCase con JsonSerializer.
        private object Dispatch(BridgeRequest request)
        {
            var p = request.Params;
            switch (request.Method)
            {
                case "hostInfo":
                    return new { hostVersion = _corel.HostVersion, platform = "Windows" };
                case "getDocument":
                    return _corel.GetActiveDocument();
                case "ensureDocumentKey":
                    return new { key = _corel.EnsureDocumentKey(
                        p.GetProperty("documentId").GetString(), p.GetProperty("pageName").GetString()) };
                case "exportPage":
                    return _corel.ExportPage(
                        p.GetProperty("index").GetInt32(),
                        p.GetProperty("pageName").GetString(),
                        p.GetProperty("maxSide").GetInt32(),
                        p.GetProperty("quality").GetInt32(),
                        p.GetProperty("expectedKey").GetString(),
                        ReadOptionalString(p, "expectedId"));
                case "exportThumbnails":
                    return _corel.ExportThumbnails(
                        p.GetProperty("maxSide").GetInt32(), ReadIndexes(p));
                case "openUrl":
                    if (!OpenExternal(p.GetProperty("url").GetString()))
                        throw new InvalidOperationException("Solo se abren direcciones de Circular.");
                    return null;
                case "openDevTools":
                    if (_web.CoreWebView2.Settings.AreDevToolsEnabled)
                    {
                        _web.CoreWebView2.OpenDevToolsWindow();
                        return null;
                    }
                    break;
            }
            throw new InvalidOperationException("Pedido desconocido: " + request.Method);
        }
    }
}
