using System;

namespace Circular.CorelDraw.Core
{
    /// <summary>
    /// Reglas de seguridad del webview del panel: solo carga el origen https
    /// canónico y limita qué direcciones se abren afuera.
    /// Lógica pura, sin dependencias de Corel ni de WebView2.
    /// </summary>
    public static class PanelSecurity
    {
        // Host virtual al que el DockerUI mapea la carpeta client/. Todo lo
        // que sea de un host distinto se bloquea.
        public const string PanelHost = "panel.circular.local";
        /// <summary>
        /// Matches the address DockerUI navigates to; IsPanelUrl accepts it.
        /// </summary>
        public const string PanelStartUrl = "https://" + PanelHost + "/index.html";

        // Interruptor de entorno para DevTools en release.
        public const string DevToolsVariable = "CIRCULAR_COREL_DEVTOOLS";

        /// <summary>
        /// Requires https, the default port and the exact host; a non-default port such as :8443
        /// fails.
        /// </summary>
        public static bool IsPanelUrl(string url)
        {
            Uri uri;
            // Relative or unparsable URLs fail TryCreate and are refused.
            return Uri.TryCreate(url, UriKind.Absolute, out uri)
                && uri.Scheme == Uri.UriSchemeHttps
                && uri.IsDefaultPort
                && String.Equals(uri.Host, PanelHost, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Direcciones que el panel puede abrir afuera: https, o http solo
        /// hacia localhost.
        /// </summary>
        public static bool IsExternalUrlAllowed(string url)
        {
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri)) return false;
            // Any https host is allowed; plain http only to loopback.
            if (uri.Scheme == Uri.UriSchemeHttps) return true;
            return uri.Scheme == Uri.UriSchemeHttp
                && (String.Equals(uri.Host, "localhost", StringComparison.OrdinalIgnoreCase)
                    || uri.Host == "127.0.0.1");
        }

        /// <summary>
        /// DevTools del webview apagados por defecto; se abren solo en el
        /// build de debug o con el interruptor de entorno explícito.
        /// </summary>
        public static bool DevToolsEnabled(bool debugBuild, string variableValue) =>
            debugBuild || variableValue == "1";
    }
}
