using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Text.RegularExpressions;
using System.Net.NetworkInformation;
using System.Collections.Generic;
using System.Threading.Tasks;
using SytaRel.Models;
using System.Collections.Concurrent;
using System.Linq;

public sealed class UpnpDevice : SelectedBindBase
{
    #region DLNA
    /// <summary>
    /// The setters only store the value; nothing in this class raises a change notice when a field
    /// changes.
    /// </summary>
    private string ip;
    public string IP
    {
        get
        {
            return ip;
        }
        set
        {
            ip = value;
        }
    }
    private string manufacturer;
    public string Manufacturer
    {
        get
        {
            return manufacturer;
        }
        set
        {
            manufacturer = value;
        }
    }
    private string modelName;
    public string ModelName
    {
        get
        {
            return modelName;
        }
        set
        {
            modelName = value;
        }
    }
    private string modelDesc;
    public string ModelDescription
    {
        get
        {
            return modelDesc;
        }
        set
        {
            modelDesc = value;
        }
    }
    private string modelType;
    public string ModelType
    {
        get
        {
            return modelType;
        }
        set
        {
            modelType = value;
        }
    }
    private string friendlyName;
    public string FriendlyName
    {
        get
        {
            return friendlyName;
        }
        set
        {
            friendlyName = value;
        }
    }
    #endregion
    /// <summary>
    /// Where the SSDP search is sent: the UPnP multicast group unless a setting points it elsewhere.
    /// </summary>
    public static IPEndPoint SearchEndPoint = new IPEndPoint(IPAddress.Parse("239.255.255.250"), 1900);

    /// <summary>
    /// Never throws: the outer catch returns whatever had been added to adds so far, and the result
    /// may be empty.
    /// </summary>
    public static Dictionary<string, UpnpDevice> DiscoverDevices()
    {
        Dictionary<string, UpnpDevice> adds = new Dictionary<string, UpnpDevice>();
        try
        {
            // Two workers add to this at once, so it is concurrent. TryAdd keeps only the first
            // location seen per IP, so a device answering on two cards, or a second root device on
            // the same IP, is dropped.
            ConcurrentDictionary<string, string> descriptions = new ConcurrentDictionary<string, string>();

            var localAddrs = GetLocalIPv4Addresses();

            string searchRequest = "M-SEARCH * HTTP/1.1\r\n" +
                "ST: upnp:rootdevice\r\n" +
                "MAN: \"ssdp:discover\"\r\n" +
                "MX: 3\r\n" +
                "HOST: 239.255.255.250:1900\r\n";

            IPAddress responseAddr = IPAddress.Parse("0.0.0.0");
            // This is only the starting value passed by ref; ReceiveFrom replaces it with the
            // sender's endpoint.
            IPEndPoint anyEndPoint = new IPEndPoint(IPAddress.Parse("0.0.0.0"), 1900);
            IPEndPoint upnpEndPoint = SearchEndPoint;

            ParallelOptions parallelOptions = new ParallelOptions();
            // At most two cards are searched at once, so with four cards the search takes at least
            // two rounds of waiting.
            parallelOptions.MaxDegreeOfParallelism = 2;

            Parallel.ForEach(localAddrs, parallelOptions, localAddress =>
            {
                Socket socket = null;
                try
                {
                    socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                    // Binding to the card's own address with port 0 makes the search leave through
                    // that card on a system-chosen port. The replies arrive at that same port.
                    socket.Bind(new IPEndPoint(localAddress, 0));
                    // Replies are awaited for the MX time; the timeout ends reception on this card.
                    socket.ReceiveTimeout = 3000;
                    // The search is sent once, with no retry, so a lost datagram means the device
                    // is missed.
                    socket.SendTo(Encoding.ASCII.GetBytes(searchRequest), SocketFlags.None, upnpEndPoint);

                    // A datagram holds at most 65,507 bytes of data, so no reply is cut short.
                    byte[] requestData = new byte[65507];


                    // ReceiveTimeout applies to each ReceiveFrom call, so every reply restarts the
                    // 3 s wait. The loop ends only after 3 s of silence or another error.
                    while (true)
                    {
                        try
                        {
                            System.Net.EndPoint tempRemoteEP = anyEndPoint;
                            int count = socket.ReceiveFrom(requestData, ref tempRemoteEP);
                            IPEndPoint remoteEndPoint = tempRemoteEP as IPEndPoint;

                            if (count <= 0 || remoteEndPoint == null)
                            {
                                break;
                            }
                            // The header checks below ignore case; the location is taken as
                            // received, since its path may have capitals.
                            string ddRespData = Encoding.ASCII.GetString(requestData, 0, count);
                            if (ddRespData.Contains("upnp:rootdevice", StringComparison.OrdinalIgnoreCase) && ddRespData.Contains("location", StringComparison.OrdinalIgnoreCase))
                            {
                                responseAddr = remoteEndPoint.Address;
                                // GetLocation may return an empty string here; such entries are
                                // filtered out later.
                                descriptions.TryAdd(responseAddr.ToString(), GetLocation(ddRespData, "location"));
                            }
                        }
                        catch (Exception ex)
                        {
                            // A receive timeout raises a SocketException, so this is the normal
                            // way the loop ends and it is not logged.
                            if (ex is SocketException)
                            {
                                break;
                            }
                            else
                            {
                                CommonLogger.Instance().WriteWarn("upnp catch exception1:" + ex.Message);
                                break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    CommonLogger.Instance().WriteWarn("upnp catch exception2:" + ex.Message);
                }
                finally
                {
                    if (socket != null)
                    {
                        socket.Close();
                    }
                }
            });

            // Entries are lowercase and are matched as substrings of the lowercased manufacturer,
            // so short ones such as "tv" match any maker name containing those letters.
            string[] filterItems = new string[] { "hisense", "haier", "海信", "海尔", "smarttv", "google", "小米",
                            "网络电视", "电视", "tv", "康佳", "four", "chang", "创维", "coocaa", "skyworth", "0p2p0", "淘宝全球购",
                            "tcl", "乐视", "letv", "十万个为什么", "panasonic", "acer", "阿尔法", "avtokontakt", "bas-ip", "beward",
                            "devel.ltd", "dgm&amp;", "eyenetvideo", "firstwin", "haivision", "hankvision", "hbuilder", "hikvision",
                            "hunan" };

            foreach (string upnp in descriptions.Keys.OrderBy(x => x.Length))
            {
                try
                {
                    UpnpDevice ssdpObj = new UpnpDevice();
                    // The indexer cannot miss, since the key comes from the same dictionary and
                    // nothing is removed after the parallel loop.
                    string content = descriptions[upnp];
                    // GetLocation returns an empty string when the reply had no location line, so
                    // such entries are skipped here, as is a location that is not an http address
                    // on the device that replied.
                    if (string.IsNullOrWhiteSpace(content)) continue;
                    if (!Uri.TryCreate(content, UriKind.Absolute, out Uri location) || location.Scheme != Uri.UriSchemeHttp || location.Host != upnp) continue;

                    ssdpObj.IP = upnp;

                    XmlReaderSettings readerSettings = new XmlReaderSettings();
                    // The DTD is ignored and no resolver is set, so loading the description never
                    // fetches external entities. The content itself is the checked location that
                    // XmlReader.Create opens.
                    readerSettings.DtdProcessing = DtdProcessing.Ignore;
                    readerSettings.XmlResolver = null;
                    XDocument xDocument;
                    // Given a string, XmlReader.Create opens it as a URI and fetches it over the
                    // network. A failed fetch or bad XML throws, and the catch below skips this
                    // device.
                    using (XmlReader reader = XmlReader.Create(content, readerSettings))
                    {
                        xDocument = XDocument.Load(reader);
                    }
                    // Descendants walks the whole tree, including embedded devices, so a later
                    // element overwrites an earlier one. The last friendlyName in document order
                    // is the one kept.
                    foreach (var node in xDocument.Descendants())
                    {
                        // Only the local name is compared, lowercased, so the element's namespace
                        // and case do not matter.
                        var nodeKey = node.Name?.LocalName?.ToLowerInvariant();
                        switch (nodeKey)
                        {
                            case "friendlyname":
                                ssdpObj.FriendlyName = node.Value;
                                break;
                            case "modelname":
                                ssdpObj.ModelName = node.Value;
                                break;
                            case "modeldescription":
                                ssdpObj.ModelDescription = node.Value;
                                break;
                            case "manufacturer":
                                ssdpObj.Manufacturer = node.Value;
                                break;
                            case "modeltype":
                                ssdpObj.ModelType = node.Value;
                                break;
                            default:
                                break;
                        }
                    }
                    // Devices whose texts name an upnp:// address or whose maker is on the list above
                    // (TVs, set-top boxes, cameras) are skipped; the rest are kept.
                    if (!((ssdpObj.FriendlyName != null && ssdpObj.FriendlyName.ToLower().Contains("upnp://")) ||
                        (ssdpObj.ModelDescription != null && ssdpObj.ModelDescription.ToLower().Contains("upnp://")) ||
                        (ssdpObj.ModelType != null && ssdpObj.ModelType.ToLower().Contains("upnp://")) ||
                        (ssdpObj.Manufacturer != null && filterItems.Any(x => ssdpObj.Manufacturer.ToLower().Contains(x)))))
                    {
                        adds.Add(upnp, ssdpObj);
                    }
                    continue;
                }
                catch (Exception) { }
            }
        }
        catch (Exception) { }
        return adds;
    }

    /// <summary>
    /// Returns an empty list if enumerating the interfaces throws, or the addresses collected so
    /// far if the failure comes midway.
    /// </summary>
    public static List<IPAddress> GetLocalIPv4Addresses()
    {
        List<IPAddress> ips = new List<IPAddress>();
        try
        {
            NetworkInterface[] nets = NetworkInterface.GetAllNetworkInterfaces();
            for (int i = 0; i < nets.Length; i++)
            {
                NetworkInterface net = nets[i];
                // 活动的,并且支持多播 && 不是环回接口 && 不是 tunnel 接口
                if (net.OperationalStatus == OperationalStatus.Up &&
                    net.SupportsMulticast &&
                    net.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                    net.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                {
                    // Matching is on substrings of the lowercased description, so "virtual" also
                    // removes any adapter whose description merely contains that word.
                    string description = net.Description.ToLower();
                    if (!description.Contains("vmware") &&
                        !description.Contains("vethernet") &&
                        !description.Contains("virtualbox") &&
                        !description.Contains("virtual") &&
                        !description.Contains("bluetooth") &&
                        !description.Contains("loopback"))
                    {
                        foreach (UnicastIPAddressInformation ip in net.GetIPProperties().UnicastAddresses)
                        {
                            string address = ip.Address.ToString();
                            // The "169." prefix drops link-local 169.254.x.x addresses, and with
                            // them any other address starting with 169.
                            if (ip.Address.AddressFamily == AddressFamily.InterNetwork &&
                                !address.StartsWith("127.", StringComparison.Ordinal) &&
                                !address.StartsWith("169.", StringComparison.Ordinal))
                            {
                                ips.Add(ip.Address);
                            }
                        }
                    }
                }
            }
        }
        catch (Exception) { }
        return ips;
    }
    private static string GetLocation(string source, string header)
    {
        Match m = Regex.Match(source, @"(?<=\n" + header + @":)(?<edm>(.*?))\r", RegexOptions.IgnoreCase | RegexOptions.Multiline);
        if (!m.Success) return string.Empty;
        // Group 1 is the unnamed inner group, which holds the same text as edm, because unnamed
        // groups are numbered before named ones.
        return m.Groups[1].Value.Trim();
    }
}
