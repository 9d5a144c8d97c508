/*
 * Unit tests for barcode parts. They cover grouping page files into stacks, splitting a barcode
 * value into key and value pairs, and saving results to XML and finding them again by name. They
 * also cover how barcodes compare and how a license request reports usage. The stack and XML tests
 * work in temporary Scans folders. The license test answers the request itself through a local
 * HttpListener.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Belveza.Imaging.Barcode;
using Belveza.Imaging.BarcodeLegacy;
using Xunit;

namespace BarcodeSplitterTests
{
    public class PartsTests
    {
        [Fact]
        public void StackBuilderGroupsPagesIntoStacksSortedByPage()
        {
            using (Scans s = new Scans())
            {
                // Two prefixes of "doc" and 20 digits; each file adds "_" and a three-digit page
                // number.
                string one = "doc" + new string('1', 20), two = "doc" + new string('2', 20);
                // The pages are created out of order. other_001.tif has a different prefix and is
                // expected to form no stack.
                foreach (string name in new[] { one + "_002.tif", one + "_000.tif", one + "_001.pdf", one + "_003.TIF", two + "_005.tif", "other_001.tif" })
                    File.WriteAllText(s.Path(name), "");

                Dictionary<string, Belveza.Imaging.Barcode.Stack> stacks = new StackBuilder(s.Dir).GetStacks().ToDictionary(st => st.Name);

                Assert.Equal(new[] { one, two }, stacks.Keys.OrderBy(k => k));
                // Pages 0, 1 and 2 come back sorted, although they were created as 2, 0, 1. The
                // upper-case _003.TIF is not among them.
                Assert.Equal(new int?[] { 0, 1, 2 }, stacks[one].Files.GetSortedList().Select(f => f.PageIndex));
                Assert.Equal(5, Assert.Single(stacks[two].Files).PageIndex);
            }
        }

        [Fact]
        public void ValueSplitterPairsThePartsOrSplitsKeyValueFields()
        {
            // With the default "#", the parts pair up as a=1 and B=2, and the unpaired "odd" at
            // the end is dropped.
            Dictionary<string, string> pairs = new BarcodeValueSplitter().Split("a#1#B#2#odd");
            Assert.Equal(2, pairs.Count);
            // Keys are found regardless of case: "A" finds a and "b" finds B.
            Assert.Equal("1", pairs["A"]);
            Assert.Equal("2", pairs["b"]);

            Dictionary<string, string> fields = new BarcodeValueSplitter(";", "=").Split("a=1;b=x=y;c;=4");
            // "b=x=y" splits at the first "=" only. "c" has no delimiter and "=4" has an empty
            // key, so both are dropped; the order is kept.
            Assert.Equal(new[] { "a=1", "b=x=y" }, fields.Select(f => f.Key + "=" + f.Value));

            // An empty separator is refused.
            Assert.Throws<ArgumentNullException>(() => new BarcodeValueSplitter(""));
        }

        [Fact]
        public void ResultsSaveAsXmlAndAreFoundByName()
        {
            using (Scans s = new Scans())
            {
                BarcodeResult result = new BarcodeResult { FileName = s.Path("scan.tif"), PostboxLineId = 3, Duration = 12 };
                result.Barcodes.Add(new Barcode { Text = "A1", Type = "CODE128", PageIndex = 1, Rectangle = new Rectangle(1, 2, 3, 4), Direction = BarcodeReadDirection.ForwardInverted });
                result.OtherBarcodes.Add(new Barcode { Text = "O", Direction = BarcodeReadDirection.Horizontal });
                string sub = Directory.CreateDirectory(s.Path("sub")).FullName;

                // SaveToXml writes scan.xml next to the scan, SaveToXmlDir writes the same name
                // into sub, and SaveToXmlFile writes the given path.
                result.SaveToXml();
                result.SaveToXmlDir(sub);
                result.SaveToXmlFile(s.Path("named.xml"));

                foreach (string xml in new[] { s.Path("scan.xml"), Path.Combine(sub, "scan.xml"), s.Path("named.xml") })
                {
                    BarcodeResult back;
                    using (FileStream fs = File.OpenRead(xml)) back = (BarcodeResult)new XmlSerializer(typeof(BarcodeResult)).Deserialize(fs);
                    // All three files must read back the same file name, line id, duration,
                    // rectangle and direction, and the other barcodes list as well.
                    Assert.Equal(new object[] { result.FileName, 3, 12 }, new object[] { back.FileName, back.PostboxLineId, back.Duration });
                    Barcode b = Assert.Single(back.Barcodes);
                    Assert.Equal(new object[] { "A1", "CODE128", 1, new Rectangle(1, 2, 3, 4), BarcodeReadDirection.ForwardInverted }, new object[] { b.Text, b.Type, b.PageIndex, b.Rectangle, b.Direction });
                    Assert.Equal("O", Assert.Single(back.OtherBarcodes).Text);
                }

                BarcodeResultCollection coll = new BarcodeResultCollection { new BarcodeResult { FileName = "b.tif" }, result };
                // The lookup ignores case, so "SCAN.TIF" finds scan.tif; an unknown name gives
                // null.
                Assert.Same(result, coll.GetByFileName(s.Path("SCAN.TIF")));
                Assert.Null(coll.GetByFileName("c.tif"));
            }
        }

        [Fact]
        public void BarcodesOrderAndEqualByTextIgnoringCase()
        {
            List<Barcode> list = new[] { "a", "C", "b" }.Select(t => new Barcode { Text = t }).ToList();
            list.Sort();
            // Sorting gives "C", "b", "a": descending by text, ignoring case.
            Assert.Equal(new[] { "C", "b", "a" }, list.Select(b => b.Text));
            // Equality ignores case and page index.
            Assert.True(new Barcode { Text = "x", PageIndex = 1 }.Equals(new Barcode { Text = "X", PageIndex = 2 }));
            Assert.Equal(-1, new Barcode { Text = "a" }.CompareTo(null));
            // The set keeps one entry, so the hash code also ignores case.
            Assert.Single(new HashSet<Barcode> { new Barcode { Text = "x" }, new Barcode { Text = "X" } });
        }

        [Fact]
        public async Task LicenseRequestReportsTheUsageAndPassesOnARefusal()
        {
            // Binding port 0 makes the system pick a free port, which is released again for
            // HttpListener.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            using (HttpListener server = new HttpListener())
            {
                server.Prefixes.Add("http://127.0.0.1:" + port + "/");
                server.Start();
                // The context is awaited before Send starts, so the request cannot arrive unheard.
                Task<HttpListenerContext> incoming = server.GetContextAsync();
                // Send runs on a pool thread because it blocks until the reply.
                Task send = Task.Run(() => new LicenseRequest().Send("http://127.0.0.1:" + port + "/license", 7));

                // Waits for the request for at most ten seconds instead of hanging the run.
                Assert.Same(incoming, await Task.WhenAny(incoming, Task.Delay(10000)));
                HttpListenerContext context = await incoming;
                Assert.Equal(Environment.UserName, context.Request.QueryString["username"]);
                Assert.Equal("7", context.Request.QueryString["barcodecount"]);
                Assert.Equal(Environment.MachineName, context.Request.QueryString["computername"]);
                // A 403 answer must reach the caller as a WebException.
                context.Response.StatusCode = 403;
                context.Response.Close();

                await Assert.ThrowsAsync<WebException>(() => send);
            }
        }
    }
}
