/*
 * Checks the Core rules the adapter depends on by calling their static helpers with literal
 * inputs: page lookup and document verification, export sizing, dirty-flag preservation, reentrant
 * request queuing, message parsing, panel URL and DevTools rules, and the document key format.
 * Failures are compared by their HostException codes.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using Circular.CorelDraw.Core;
using Xunit;

namespace Circular.CorelDraw.Tests
{
    // Las reglas de Core en las que descansan los pedidos.
    public class CoreTests
    {
        /// <summary>
        /// Asserts that the action throws a HostException and returns its Code, so each failure
        /// check fits on one line.
        /// </summary>
        private static string CodeOf(Action action) => Assert.Throws<HostException>(action).Code;

        [Fact]
        public void PageGuardCodes()
        {
            // "Interior" appears twice so that unique and duplicate lookups are both covered;
            // FindPage returns the 1-based index, so "Portada" gives 1.
            var names = new[] { "Portada", "Interior", "Interior" };
            Assert.Equal(1, PageGuard.FindPage(names, "Portada"));
            Assert.Equal(PageGuard.PageNameRequired, CodeOf(() => PageGuard.FindPage(names, " ")));
            Assert.Equal(PageGuard.DuplicatePageName, CodeOf(() => PageGuard.FindPage(names, "Interior")));
            // The match is case-sensitive: "portada" is not found, and that is reported as
            // DocumentChanged.
            Assert.Equal(PageGuard.DocumentChanged, CodeOf(() => PageGuard.FindPage(names, "portada")));
            // Index 1 holds "A", so expecting "B" there fails, which shows that indexes are
            // 1-based.
            Assert.Equal(PageGuard.DocumentChanged, CodeOf(() => PageGuard.VerifyPageAt(new[] { "A", "B" }, 1, "B")));

            // With no stored key, null expected id and key values pass.
            PageGuard.VerifyDocument("a.cdr", null, null, null);
            // A different expected id fails, and so does expecting a key when none is stored.
            Assert.Equal(PageGuard.DocumentChanged, CodeOf(() => PageGuard.VerifyDocument("a.cdr", "k", "b.cdr", null)));
            Assert.Equal(PageGuard.DocumentChanged, CodeOf(() => PageGuard.VerifyDocument("a.cdr", null, "a.cdr", "k")));
        }

        [Fact]
        public void ExportSizingClampsAndKeepsThinPages()
        {
            // 200×100 at maxSide 10000 gives 6000×3000, so here the long side stops at 6000 rather
            // than reaching maxSide.
            Assert.Equal((6000, 3000), ExportSizing.Fit(200, 100, 10000));
            // A maxSide of 0 still yields 1×1.
            Assert.Equal((1, 1), ExportSizing.Fit(200, 100, 0));
            // The short side would be 100/6000 of a pixel, which rounds to 0; it is kept at 1.
            Assert.Equal((100, 1), ExportSizing.Fit(6000, 1, 100));
            Assert.Throws<ArgumentOutOfRangeException>(() => ExportSizing.Fit(0, 100, 100));
        }

        [Fact]
        public void CleanStateRestoresTheFlagWhenWorkThrows()
        {
            var dirty = false;
            // The work marks the flag dirty and then throws; Keep rethrows the exception and the
            // flag goes back to false.
            Assert.Throws<InvalidOperationException>(() => CleanState.Keep<int>(
                () => dirty, value => dirty = value, () => { dirty = true; throw new InvalidOperationException(); }));
            Assert.False(dirty);

            // Keep restores the earlier value rather than clearing it, so a dirty flag stays
            // dirty.
            dirty = true;
            CleanState.Keep(() => dirty, value => dirty = value, () => 0);
            Assert.True(dirty);
        }

        [Fact]
        public void RequestQueueRunsReentrantWorkInOrder()
        {
            var queue = new RequestQueue();
            var log = new List<string>();
            // Run calls made while a run is in progress are queued rather than executed at once:
            // "primero" is logged first, the queued items follow in order with Busy still true,
            // and Busy is false at the end.
            queue.Run(() =>
            {
                queue.Run(() => log.Add("segundo " + queue.Busy));
                queue.Run(() => log.Add("tercero"));
                log.Add("primero");
            });
            Assert.Equal(new[] { "primero", "segundo True", "tercero" }, log);
            Assert.False(queue.Busy);
        }

        [Fact]
        public void BridgeMessageParseRefusesBadMessages()
        {
            // Invalid JSON, an array, a missing id, a numeric id and a missing method each throw
            // FormatException.
            foreach (var bad in new[] { "{", "[]", "{\"method\":\"hostInfo\"}", "{\"id\":1,\"method\":\"hostInfo\"}", "{\"id\":\"1\"}" })
                Assert.Throws<FormatException>(() => BridgeMessage.Parse(bad));

            // A params value that is not an object comes back as a JSON object.
            var request = BridgeMessage.Parse("{\"id\":\"1\",\"method\":\"getDocument\",\"params\":5}");
            Assert.Equal("getDocument", request.Method);
            Assert.Equal(JsonValueKind.Object, request.Params.ValueKind);
        }

        [Fact]
        public void PanelSecurityRules()
        {
            // The scheme, host and port must match exactly: plain http, another port and a longer
            // host that merely starts with the panel host are all rejected.
            Assert.True(PanelSecurity.IsPanelUrl(PanelSecurity.PanelStartUrl));
            Assert.False(PanelSecurity.IsPanelUrl("http://panel.circular.local/index.html"));
            Assert.False(PanelSecurity.IsPanelUrl("https://panel.circular.local:8443/index.html"));
            Assert.False(PanelSecurity.IsPanelUrl("https://panel.circular.local.example.com/"));

            // External links are allowed over https to any host, over http only to localhost, and
            // never as file URLs.
            Assert.True(PanelSecurity.IsExternalUrlAllowed("https://example.com/x"));
            Assert.True(PanelSecurity.IsExternalUrlAllowed("http://localhost:3000/"));
            Assert.False(PanelSecurity.IsExternalUrlAllowed("http://example.com/"));
            Assert.False(PanelSecurity.IsExternalUrlAllowed("file:///C:/Windows"));

            // DevTools are on when the flag is true or the second argument is exactly "1"; "true"
            // does not count.
            Assert.True(PanelSecurity.DevToolsEnabled(true, null));
            Assert.True(PanelSecurity.DevToolsEnabled(false, "1"));
            Assert.False(PanelSecurity.DevToolsEnabled(false, "true"));
        }

        [Fact]
        public void DocumentKeysFormat()
        {
            // A new key is valid; null, an uppercase 32-hex value and the dashed GUID form are
            // rejected.
            Assert.True(DocumentKeys.IsValid(DocumentKeys.New()));
            Assert.False(DocumentKeys.IsValid(null));
            Assert.False(DocumentKeys.IsValid(Guid.NewGuid().ToString("N").ToUpperInvariant()));
            Assert.False(DocumentKeys.IsValid(Guid.NewGuid().ToString()));
        }
    }
}
