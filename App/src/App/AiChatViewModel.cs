/*
 * Drives an AI customer-service chat panel. A typed or supplied question becomes a customer bubble
 * plus an answer bubble in the thinking state. A background task then either refuses the question
 * against a local keyword list or posts it to a signed HTTP endpoint. Replies are shown ten
 * characters at a time through actions posted to the UI thread, and a tagged intent can link the
 * answer to a matching folder in the scanned tree. Small nested classes carry the question, answer
 * bubble, text builder and response between the worker thread and those UI callbacks, and each
 * path through the background task ends in FinishAnswer, which gives input back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using TS.Language;
using TS.MvvmLight;
using TS.MvvmLight.Command;
using TS.MvvmLight.Messaging;
using TS.MvvmLight.Threading;
using SytaRel.Helper;
using SytaRel.Helper.Filter;
using SytaRel.Models;

namespace App
{
    public sealed partial class AiChatViewModel : ViewModelBase
    {
        /// <summary>
        /// Compared with the folder type mapped from a reply's intent. When equal, the folder
        /// search uses MatchesIntentFolder instead of MatchesTypeFolder.
        /// </summary>
        internal const FolderType ExtensionFolderType = (FolderType)3;

        private string askText;
        private ObservableCollection<IntentMessage> aiMsgs;
        private IntentMessage lastItem;
        private bool isLimit;
        private bool isSended;
        private HttpClient httpClient;
        private ChatLanguage chatLanguage;
        /// <summary>
        /// Starts true so the input box has focus when the panel opens.
        /// </summary>
        private bool isFocused = true;
        /// <summary>
        /// Cleared by SendQuestion while a request is running and set again by FinishAnswer.
        /// </summary>
        private bool enableAsk = true;

        /// <summary>
        /// Per-culture maximum question length for the local keyword check; a question longer than
        /// its culture's limit skips the check. For example, with a limit of 16, a 20-character
        /// question gives false and goes to the service. A culture missing from this table never
        /// loads a keyword file. Keys compare case-insensitively.
        /// </summary>
        private readonly Dictionary<string, int> keywordLengthLimits =
            new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
            {
                {StringTable.dpy(2051040575), 59},
                {StringTable.dpy(2051040515), 30},
                {StringTable.dpy(2051040535), 25},
                {StringTable.dpy(2051040539), 16},
                {StringTable.dpy(2051042031), 16}
            };

        private string userId = string.Empty;
        /// <summary>
        /// Empty until the first successful reply supplies one; later requests send it back so the
        /// service can continue the same conversation.
        /// </summary>
        private string conversationId = string.Empty;
        private readonly object syncRoot = new object();
        /// <summary>
        /// Culture whose keyword list is cached in chatLanguage; a different culture forces a
        /// reload in MatchesLocalKeywords.
        /// </summary>
        private string currentCulture = string.Empty;
        /// <summary>
        /// Reset at the end of the constructor and read by OnWindowClosed to measure how long the
        /// panel stayed open.
        /// </summary>
        private DateTime openedAt = DateTime.Now;

        public AiChatViewModel()
        {
            // Seeds the list with a localized greeting from the helper and an empty Predefined
            // item ahead of any conversation.
            AIMsgs = new ObservableCollection<IntentMessage>
            {
                new IntentMessage {Type = TemplateSource.AIHelper, Msg = LanguageSettings.GetLocalizedString(StringTable.dpy(2051042035))},
                new IntentMessage {Type = TemplateSource.Predefined}
            };

            // Reports the open event. Its one label takes one of two values, chosen by whether the
            // main view is currently on the Scan page.
            AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.AICustomer, AnalyticsEvent.AICustomer_Click_AICustomerOpen,
                new Dictionary<string, string> {
                    { StringTable.dpy(2051041992), MainViewModel
                                              .Instance
                                              .NavigateToken
                                          == ScanTask.Scan
                                              ? StringTable.dpy(2051041965)
                                              : StringTable.dpy(2051042015)
                    }
                });
            // Set after reporting, so the measured open time starts once the event has been sent.
            openedAt = System.DateTime.Now;
        }

        /// <summary>
        /// Each of these expression-bodied properties builds a new command object on every read
        /// rather than caching one.
        /// </summary>
        public DelegateCommand ExecuteFeedback => new DelegateCommand(OpenFeedback);

        public DelegateCommand<KeyEventArgs> ExecuteEnterAsk =>
            new DelegateCommand<KeyEventArgs>(OnPreviewKeyDown);

        public DelegateCommand<object> ExecuteAIAsk => new DelegateCommand<object>(AskAI);

        public DelegateCommand<object> ExecuteAINetError => new DelegateCommand<object>(OnRetry);

        public DelegateCommand<object> ExecuteAIRecovery => new DelegateCommand<object>(OnRecovery);

        public DelegateCommand ExecuteWindowClosed => new DelegateCommand(OnWindowClosed);

        public string AskText
        {
            get => askText;
            // Raises the change only when the text actually differs, so re-setting the same text
            // causes no binding update.
            set
            {
                if (askText != value)
                {
                    askText = value;
                    RaisePropertyChanged(StringTable.dpy(2051041974));
                }
            }
        }

        public ObservableCollection<IntentMessage> AIMsgs
        {
            get => aiMsgs;
            // Compared by reference, so assigning a different collection with the same items still
            // notifies.
            set
            {
                if (!ReferenceEquals(aiMsgs, value))
                {
                    aiMsgs = value;
                    RaisePropertyChanged(StringTable.dpy(2051041924));
                }
            }
        }

        public IntentMessage LastItem
        {
            get => lastItem;
            // Set by AskAI to each new answer bubble, so the newest answer is exposed separately
            // from the list.
            set
            {
                if (!ReferenceEquals(lastItem, value))
                {
                    lastItem = value;
                    RaisePropertyChanged(StringTable.dpy(2051041931));
                }
            }
        }

        public bool IsLimit
        {
            get => isLimit;
            // Driven from OnPreviewKeyDown as the question approaches its length cap.
            set
            {
                if (isLimit != value)
                {
                    isLimit = value;
                    RaisePropertyChanged(StringTable.dpy(2051041944));
                }
            }
        }

        public bool IsFocused
        {
            get => isFocused;
            // AskAI sets this false and then true to force two change notifications, which
            // re-focuses the box even when it was already marked focused.
            set
            {
                if (isFocused != value)
                {
                    isFocused = value;
                    RaisePropertyChanged(StringTable.dpy(2051033903));
                }
            }
        }

        public bool IsSended
        {
            get => isSended;
            set
            {
                if (isSended != value)
                {
                    isSended = value;
                    RaisePropertyChanged(StringTable.dpy(2051041902));
                }
            }
        }

        public bool EnableAsk
        {
            get => enableAsk;
            set
            {
                if (enableAsk != value)
                {
                    enableAsk = value;
                    RaisePropertyChanged(StringTable.dpy(2051041919));
                }
            }
        }

        private void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Evaluated on every key before the Return check, so the limit flag follows typing;
            // for example, a 1024-character question sets it and a 1023-character one clears it.
            IsLimit = AskText != null && AskText.Length >= 1024;
            if (e.Key != Key.Return)
            {
                return;
            }

            // Shift+Enter is left unhandled so the box can take it as a line break; plain Enter
            // sends.
            var info = (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;

            if (!info)
            {
                if (!string.IsNullOrWhiteSpace(AskText))
                {
                    AskAI(null);
                }

                // Plain Enter is marked handled even when the text is blank, so no newline is
                // inserted.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Resends a question from a bubble in the error state. ShowNetError stored the original
        /// question in that bubble's Msg, so the same bubble is reused for the new answer.
        /// </summary>
        private void OnRetry(object obj)
        {
            if (!(obj is IntentMessage message))
            {
                return;
            }

            try
            {
                message.Status = ChatStatus.Thinking;
                var check1 = message.Msg;

                // Cleared before sending so the stream updates build the new answer from empty.
                message.Msg = string.Empty;

                SendQuestion(check1.Trim(), message);
            }
            catch (Exception)
            {
            }
        }

        private void AskAI(object obj)
        {
            try
            {
                // A string parameter, such as a suggested question bound to a command, is sent as
                // is. Any other non-null parameter leaves the text empty, so nothing is sent.
                string text = string.Empty;
                if (obj != null)
                {
                    if (obj is string value)
                    {
                        text = value;
                    }
                }
                else
                {
                    text = AskText;
                    // With no parameter, a trailing answer bubble that is still thinking is
                    // dropped before the new question is added.
                    var last = AIMsgs.LastOrDefault();
                    if (last != null && last.Type == TemplateSource.AIHelper && last.Status == ChatStatus.Thinking)
                    {
                        AIMsgs.Remove(last);
                    }

                    // Disposes the client stored by a running RequestAnswer, which ends its
                    // pending request. The worker's wait then throws, and that throw reaches the
                    // failure path in ChatTaskContext.Run.
                    httpClient?.Dispose();
                }

                // Blank text sends nothing but still returns focus to the box and clears the sent
                // flag.
                if (string.IsNullOrWhiteSpace(text))
                {
                    IsFocused = false;
                    IsFocused = true;
                    IsSended = false;
                    return;
                }

                var question = new IntentMessage {Type = TemplateSource.Customer, Msg = text};
                var answer = new IntentMessage {Type = TemplateSource.AIHelper, Status = ChatStatus.Thinking};
                AIMsgs.Add(question);
                AIMsgs.Add(answer);
                LastItem = answer;
                // Only the trimmed text is sent; the bubble keeps the text as typed.
                SendQuestion(question.Msg.Trim(), answer);
            }
            catch (Exception ex)
            {
                ProcessHelper.LogError(ex);
            }
        }

        /// <summary>
        /// Runs on the UI thread. It clears and locks the input before the worker starts, so a
        /// second question cannot be sent until a posted callback calls FinishAnswer.
        /// </summary>
        private void SendQuestion(string text, IntentMessage message)
        {
            var context = new ChatTaskContext {Owner = this, Text = text, Message = message};
            AskText = string.Empty;
            EnableAsk = false;
            IsFocused = false;
            Task.Factory.StartNew(context.Run, TaskCreationOptions.PreferFairness);
        }

        /// <summary>
        /// Runs on the worker thread and blocks on each HTTP step. A transport failure, a timeout
        /// or a non-success HTTP status throws out of this method into ChatTaskContext.Run, which
        /// shows a network error. Failures found in the reply body are instead handled here by
        /// posting UI actions.
        /// </summary>
        private void RequestAnswer(string text, IntentMessage message)
        {
            var state = new ChatRequestState {Message = message, Owner = this};

            string path = StringTable.dpy(2051041871);
            string url = AppConfig.Instance.AIServiceUrl + path;
            string body = SerializableHelper.JsonSerializeCaseName(new ChatRequestInfo
            {
                App_id = AppConfig.Instance.AIAppId,
                Platform = StringTable.dpy(2051041882),
                Conversation_id = conversationId,
                User_id = userId,
                Language_code = LanguageService.Instance.CurrentLanguage?.Culture.Name,
                User_message_content = text,
                Channel = AppInfo.Instance.Trademark,
                Version = AppInfo.Instance.Version,
                Email = AnalyticsReporter.Account
            });
            // The timestamp is Unix seconds and the nonce is a fresh GUID. Both are sent as
            // headers and also go into the signed string, together with the path and the SHA-256
            // hash of the body, so the signature covers this exact request.
            string timestamp = global::SizeFormatter.FormatLong(ActivityManager.ToUnixSeconds(DateTime.Now));
            string nonce = Guid.NewGuid().ToString(StringTable.dpy(2051041836));
            string signature = SystemInfo.ComputeHmacSha256(
                StringTable.dpy(2051041844) + path + StringTable.dpy(2051041851) + timestamp + StringTable.dpy(2051041851) + nonce +
                StringTable.dpy(2051041851) + SystemInfo.HashStringSha256(body),
                StringTable.dpy(2051041795));

            state.Builder = new StringBuilder();
            using (var client = new HttpClient())
            {
                // Kept in the field so that AskAI can dispose it to abandon this request when a
                // new question is typed.
                httpClient = client;
                // Gives the whole exchange 60 seconds, including reading the reply body, because
                // ResponseContentRead is requested.
                client.Timeout = TimeSpan.FromSeconds(60);
                client.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue {NoCache = true};
                client.DefaultRequestHeaders.Connection.Add(StringTable.dpy(2051042276));
                client.DefaultRequestHeaders.UserAgent.ParseAdd(SystemInfo.GetPlatformDescription());
                client.DefaultRequestHeaders.AcceptEncoding.Add(new StringWithQualityHeaderValue(StringTable.dpy(2051042295)));

                using (var request = new HttpRequestMessage(HttpMethod.Post, url))
                {
                    request.Headers.Add(StringTable.dpy(2051042299), StringTable.dpy(2051042251));
                    request.Headers.Add(StringTable.dpy(2051042216), timestamp);
                    request.Headers.Add(StringTable.dpy(2051042234), nonce);
                    request.Headers.Add(StringTable.dpy(2051042184), signature);
                    request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(StringTable.dpy(2051042202)));
                    request.Headers.ExpectContinue = false;
                    request.Content = new StringContent(body, Encoding.UTF8, StringTable.dpy(2051042202));

                    var sendTask = client.SendAsync(request, HttpCompletionOption.ResponseContentRead);
                    sendTask.Wait();
                    using (var response = sendTask.Result)
                    {
                        // A non-success status throws here and skips all of the handling below.
                        response.EnsureSuccessStatusCode();
                        var readTask = response.Content.ReadAsStreamAsync();
                        readTask.Wait();
                        using (var stream = readTask.Result)
                        using (var reader = new StreamReader(stream, Encoding.UTF8))
                        {
                            var context = new ChatResponseContext {State = state};
                            string json = reader.ReadToEnd();
                            context.Response = json != null ? SerializableHelper.JsonDerialize<ChatResposeInfo>(json) : null;

                            if (context.Response == null)
                            {
                                WindowDocker.PostToUi(context.State.OnNoResponse);
                                return;
                            }

                            // Codes 0 and 200 both count as success. 516 maps to Taboowords, 517
                            // and 429 map to Blacklist, and any other code shows a network error
                            // on the bubble.
                            if (context.Response.Code != 0 && context.Response.Code != 200)
                            {
                                var error = new ErrorContext {Response = context, ErrorKind = ChatStatus.NetError};
                                if (error.Response.Response.Code == 516)
                                {
                                    error.ErrorKind = ChatStatus.Taboowords;
                                }
                                else if (error.Response.Response.Code == 517 || error.Response.Response.Code == 429)
                                {
                                    error.ErrorKind = ChatStatus.Blacklist;
                                }

                                WindowDocker.PostToUi(error.ApplyError);
                                return;
                            }

                            if (string.IsNullOrWhiteSpace(context.Response.Content))
                            {
                                WindowDocker.PostToUi(context.State.OnEmptyContent);
                                return;
                            }

                            // Only the first successful reply sets the conversation id; later
                            // replies do not replace it.
                            if (string.IsNullOrEmpty(conversationId))
                            {
                                conversationId = context.Response.Conversation_id;
                            }

                            try
                            {
                                // Splits the reply into ten-character chunks, rounding up. For
                                // example, 25 characters give (25+9)/10 = 3 chunks, and the last
                                // chunk starts at 20 with length Min(10, 5) = 5.
                                var chunks = Enumerable.Range(0, (context.Response.Content.Length + 9) / 10)
                                    .Select(new Func<int, string>(context.GetChunk));
                                foreach (string chunk in chunks)
                                {
                                    context.State.Builder.Append(chunk);
                                    // The UI delegate is created once and the same instance is
                                    // posted for every chunk.
                                    if (context.State.StreamAction == null)
                                    {
                                        context.State.StreamAction = context.State.OnStreamUpdate;
                                    }

                                    WindowDocker.PostToUi(context.State.StreamAction);
                                    // The pause between chunks paces the reveal, so a 3-chunk
                                    // reply takes about 120 ms. Each post shows the whole text
                                    // built so far, not just the new chunk.
                                    Thread.Sleep(40);
                                }

                                // A tag with the default intent type gets no analytics and no
                                // folder link.
                                var tag = context.Response.Tag;
                                if (tag != null && tag.Intent_type != default(IntentType))
                                {
                                    var labels = new Dictionary<string, string>();
                                    if (!string.IsNullOrEmpty(tag.File_formats))
                                    {
                                        // The label is the lower-cased format list when formats
                                        // are given, and otherwise the intent name in upper case.
                                        // OnRecovery uses the same scheme.
                                        labels.Add(StringTable.dpy(2051041992), tag.File_formats.ToLowerInvariant());
                                    }
                                    else
                                    {
                                        labels.Add(StringTable.dpy(2051041992), tag.Intent_type.ToString().ToUpperInvariant());
                                    }

                                    AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.AICustomer,
                                        AnalyticsEvent.AICustomer_Result_Intent, labels);

                                    // Folder linking is attempted only on the Scan page, with
                                    // search closed and the window neither suspended, pinned nor
                                    // topmost. Otherwise ApplyIntent is never posted and the
                                    // bubble gets no tag.
                                    if (MainViewModel.Instance.NavigateToken == ScanTask.Scan &&
                                        !MainViewModel.Instance.IsOpenSearch &&
                                        !WindowDocker.IsSuspended() &&
                                        !WindowDocker.IsPinned() &&
                                        !WindowDocker.IsTopmost())
                                    {
                                        var lookup = new FolderLookup {ResponseContext = context, HasFolder = false};
                                        lookup.FolderType = FilterConverter.GetFolderType(tag.Intent_type);

                                        var rootFolders = DataParseHelper.TypeFolderRoot.ChildFolderDic.Values;
                                        DiskFolder folder = lookup.FolderType == ExtensionFolderType
                                            ? rootFolders.FirstOrDefault(lookup.MatchesIntentFolder)
                                            : rootFolders.FirstOrDefault(lookup.MatchesTypeFolder);

                                        // When a folder is found and formats are named, HasFolder
                                        // records whether a child folder matches one of them. A
                                        // found folder without formats leaves HasFolder false.
                                        if (folder != null)
                                        {
                                            if (!string.IsNullOrEmpty(tag.File_formats))
                                            {
                                                var filter = new FileFormatFilter {FileFormat = tag.File_formats.ToLowerInvariant()};
                                                DiskFolder formatFolder = folder.ChildFolderDic.Values.FirstOrDefault(filter.MatchesFormat);
                                                lookup.HasFolder = formatFolder != null;
                                            }
                                        }
                                        else
                                        {
                                            // With no matching root folder, the tag is cleared, so
                                            // ApplyIntent turns the bubble's tag off.
                                            tag.Intent_type = default(IntentType);
                                            tag.File_formats = string.Empty;
                                        }

                                        WindowDocker.PostToUi(lookup.ApplyIntent);
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the worker thread. It returns true only when the whole trimmed question equals a
        /// cached keyword, ignoring case. Any exception, including one from a null culture reaching
        /// the dictionary lookup, is logged and gives false.
        /// </summary>
        private bool MatchesLocalKeywords(string text)
        {
            try
            {
                string culture = LanguageService.Instance.CurrentLanguage?.Culture.Name;
                // The keyword file is read, and an update fetched, only when the culture changes.
                // Later questions in the same culture reuse the cached list without further reads
                // or network calls.
                if (currentCulture != culture)
                {
                    chatLanguage = null;
                    currentCulture = culture;
                    if (!keywordLengthLimits.ContainsKey(culture))
                    {
                        // chatLanguage stays null here, so later calls in the same culture fall
                        // through to the empty-list check and return false.
                        return false;
                    }

                    // The file lies beside the entry assembly, and its name is built from the
                    // current culture name.
                    string path = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location),
                        StringTable.dpy(2051042163) + culture + StringTable.dpy(2051042113));
                    // With no file, no update is fetched, and keyword matching stays off for this
                    // culture.
                    if (File.Exists(path))
                    {
                        using (var reader = new StreamReader(path, Encoding.UTF8))
                        {
                            chatLanguage = SerializableHelper.JsonDerialize<ChatLanguage>(DecodeKeywords(reader.ReadToEnd()));
                        }

                        // Sends the cached version so the service can return a newer list. The
                        // file is rewritten only when the update holds at least one keyword, so an
                        // empty or failed response keeps the local list.
                        string latest = FetchChatLanguage(chatLanguage.Version);
                        ChatLanguage update = latest == null ? null : SerializableHelper.JsonDerialize<ChatLanguage>(latest);
                        if (update != null && update.Keywords != null && update.Keywords.Count > 0)
                        {
                            chatLanguage = update;
                            using (var writer = new StreamWriter(path, false, Encoding.UTF8))
                            {
                                writer.Write(EncodeKeywords(SerializableHelper.JsonSerialize(update)));
                            }
                        }
                    }
                }

                if (chatLanguage == null || chatLanguage.Keywords == null || chatLanguage.Keywords.Count == 0)
                {
                    return false;
                }

                if (keywordLengthLimits.ContainsKey(culture) && text.Length > keywordLengthLimits[culture])
                {
                    return false;
                }

                // Uses a parallel query over the keywords; the result only needs to be non-blank
                // for a match.
                string match = chatLanguage.Keywords.AsParallel()
                    .FirstOrDefault(keyword => keyword.Equals(text, StringComparison.OrdinalIgnoreCase));
                return !string.IsNullOrWhiteSpace(match);
            }
            catch (Exception ex)
            {
                ProcessHelper.LogError(ex);
                return false;
            }
        }

        /// <summary>
        /// Posts the culture and cached version to a second endpoint with the same signing and
        /// headers as RequestAnswer, but a 15-second timeout. It returns the raw reply body, or
        /// null after logging any failure, including a non-success status.
        /// </summary>
        private string FetchChatLanguage(string version)
        {
            try
            {
                string path = StringTable.dpy(2051042133);
                string url = string.Concat(AppConfig.Instance.AIServiceUrl, path);
                var languageRequest = new ChatLanguage
                {
                    Language = LanguageService.Instance.CurrentLanguage?.Culture.Name,
                    Version = version
                };
                string body = SerializableHelper.JsonSerializeCaseName(languageRequest);
                string timestamp = global::SizeFormatter.FormatLong(ActivityManager.ToUnixSeconds(DateTime.Now));
                string nonce = Guid.NewGuid().ToString(StringTable.dpy(2051041836));
                string signature = SystemInfo.ComputeHmacSha256(
                    StringTable.dpy(2051041844) + path + StringTable.dpy(2051041851) + timestamp + StringTable.dpy(2051041851) + nonce +
                    StringTable.dpy(2051041851) + SystemInfo.HashStringSha256(body),
                    StringTable.dpy(2051041795));

                using (var client = new HttpClient())
                {
                    client.Timeout = TimeSpan.FromSeconds(15);
                    client.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue {NoCache = true};
                    client.DefaultRequestHeaders.Connection.Add(StringTable.dpy(2051042276));
                    client.DefaultRequestHeaders.UserAgent.ParseAdd(SystemInfo.GetPlatformDescription());
                    client.DefaultRequestHeaders.AcceptEncoding.Add(new StringWithQualityHeaderValue(StringTable.dpy(2051042295)));

                    using (var request = new HttpRequestMessage(HttpMethod.Post, url))
                    {
                        request.Headers.Add(StringTable.dpy(2051042299), StringTable.dpy(2051042251));
                        request.Headers.Add(StringTable.dpy(2051042216), timestamp);
                        request.Headers.Add(StringTable.dpy(2051042234), nonce);
                        request.Headers.Add(StringTable.dpy(2051042184), signature);
                        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(StringTable.dpy(2051042202)));
                        request.Headers.ExpectContinue = false;
                        request.Content = new StringContent(body, Encoding.UTF8, StringTable.dpy(2051042202));

                        var sendTask = client.SendAsync(request, HttpCompletionOption.ResponseContentRead);
                        sendTask.Wait();
                        using (var response = sendTask.Result)
                        {
                            response.EnsureSuccessStatusCode();
                            var readTask = response.Content.ReadAsStreamAsync();
                            readTask.Wait();
                            using (var stream = readTask.Result)
                            using (var reader = new StreamReader(stream, Encoding.UTF8))
                            {
                                return reader.ReadToEnd();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ProcessHelper.LogError(ex);
            }

            return null;
        }

        /// <summary>
        /// Handles the button on a tagged answer bubble. It sends the bubble to listeners
        /// registered for the AIChecked token on the UI thread and reports the click with the same
        /// label scheme as the intent result event.
        /// </summary>
        private void OnRecovery(object obj)
        {
            if (!(obj is IntentMessage message))
            {
                return;
            }

            DispatcherHelper.AsyncRunOnUI(() => Messenger.Default.Send<IntentMessage>(message, ViewAction.AIChecked));
            if (message.IntentType != default(IntentType))
            {
                var labels = new Dictionary<string, string>();
                if (!string.IsNullOrEmpty(message.FileFormat))
                {
                    labels.Add(StringTable.dpy(2051041992), message.FileFormat.ToLowerInvariant());
                }
                else
                {
                    labels.Add(StringTable.dpy(2051041992), message.IntentType.ToString().ToUpperInvariant());
                }

                AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.AICustomer,
                    AnalyticsEvent.AICustomer_Click_Intent, labels);
            }
        }

        /// <summary>
        /// The handler delegate is cached in a static field, so every panel instance reuses the
        /// same Action for the feedback window.
        /// </summary>
        private void OpenFeedback()
        {
            Action handler = SharedActionHolder.CachedHandler;
            if (handler == null)
            {
                handler = SharedActionHolder.Instance.OpenFeedback;
                SharedActionHolder.CachedHandler = handler;
            }

            DispatcherHelper.AsyncRunOnUI(handler);
            AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.AICustomer,
                AnalyticsEvent.AICustomer_Click_ContactOpen, null);
        }

        /// <summary>
        /// Reports how long the panel was open. The elapsed seconds, for example 95.6, go to the
        /// formatter with 0 as its second argument.
        /// </summary>
        private void OnWindowClosed()
        {
            TimeSpan elapsed = DateTime.Now - openedAt;
            var labels = new Dictionary<string, string>
            {
                {StringTable.dpy(2051041992), global::SizeFormatter.FormatPlain(elapsed.TotalSeconds, 0)}
            };
            AnalyticsReporter.ReportCoreEvent(OperationKind.Null, EventLevel.Event, 0, EventCategory.AICustomer,
                AnalyticsEvent.AICustomer_Close_Duration, labels);
        }

        /// <summary>
        /// The keyword file holds its JSON as Base64 of the UTF-8 text, as the program's other
        /// stored files do.
        /// </summary>
        private static string DecodeKeywords(string text)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(text));
        }

        private static string EncodeKeywords(string json)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(json));
        }

        /// <summary>
        /// Ends the thinking state of an answer bubble and gives the input box back.
        /// </summary>
        private void FinishAnswer(IntentMessage message, ChatStatus status)
        {
            // Each caller reaches this method through an action posted to the UI thread, so the
            // bubble and input properties are changed there.
            message.Status = status;
            EnableAsk = true;
            IsFocused = true;
        }

        [Serializable]
        private sealed partial class SharedActionHolder
        {
            /// <summary>
            /// Filled on first use by OpenFeedback.
            /// </summary>
            public static Action CachedHandler;
            public static readonly SharedActionHolder Instance = new SharedActionHolder();

            public void OpenFeedback()
            {
                PurchaseFlow.ShowFeedback();
            }
        }

        internal sealed partial class FileFormatFilter
        {
            public string FileFormat;

            /// <summary>
            /// Format folders are named by extension; the service may name several formats
            /// separated by commas.
            /// </summary>
            public bool MatchesFormat(DiskFolder folder)
            {
                // For example, a format string of "PDF, .docx" yields "PDF" and "docx", and a
                // folder named "docx" matches.
                return FileFormat.Split(',').Any(x => string.Equals(x.Trim().TrimStart('.'), folder.FileName, StringComparison.OrdinalIgnoreCase));
            }
        }

        private sealed partial class ChatResponseContext
        {
            public ChatResposeInfo Response;
            public ChatRequestState State;

            /// <summary>
            /// Returns the index-th ten-character slice; the last slice is shorter when the length
            /// is not a multiple of ten.
            /// </summary>
            public string GetChunk(int index)
            {
                int start = index * 10;
                return Response.Content.Substring(start, Math.Min(10, Response.Content.Length - start));
            }
        }

        private sealed partial class FolderLookup
        {
            public FolderType FolderType;
            /// <summary>
            /// Set on the worker thread before ApplyIntent is posted, and read by it on the UI
            /// thread.
            /// </summary>
            public bool HasFolder;
            public ChatResponseContext ResponseContext;

            /// <summary>
            /// Documents are sorted by extension under the DocumentEx root folder, so the
            /// document intent looks there.
            /// </summary>
            public bool MatchesIntentFolder(DiskFolder folder)
            {
                return folder.FolderType == FolderType.DocumentEx;
            }

            public bool MatchesTypeFolder(DiskFolder folder)
            {
                // Matches on the folder type mapped from the reply's intent.
                return folder.FolderType == FolderType;
            }

            /// <summary>
            /// Tags the answer with the intent so its recovery button can open the folder.
            /// </summary>
            public void ApplyIntent()
            {
                ChatTag tag = ResponseContext.Response.Tag;
                IntentMessage message = ResponseContext.State.Message;
                message.IntentType = tag.Intent_type;
                message.FileFormat = tag.File_formats;
                message.HasFileFormat = HasFolder;
                // A tag cleared in RequestAnswer leaves the default intent here, which turns the
                // tag off.
                message.EnableTag = tag.Intent_type != default(IntentType);
            }
        }

        private sealed partial class ChatRequestState
        {
            public IntentMessage Message;
            public AiChatViewModel Owner;
            public StringBuilder Builder;
            /// <summary>
            /// Lazily holds the OnStreamUpdate delegate so that each chunk posts the same instance.
            /// </summary>
            public Action StreamAction;

            /// <summary>
            /// A reply that cannot be deserialized ends the bubble without an error state.
            /// </summary>
            public void OnNoResponse()
            {
                Owner.FinishAnswer(Message, ChatStatus.None);
            }

            public void OnEmptyContent()
            {
                Owner.FinishAnswer(Message, ChatStatus.None);
            }

            /// <summary>
            /// Shows the reply received so far.
            /// </summary>
            public void OnStreamUpdate()
            {
                Message.Msg = Builder.ToString();
                // Ends the thinking state at the first chunk, so the later Finish keeps the bubble
                // at None.
                Message.Status = ChatStatus.None;
            }
        }

        private sealed partial class ErrorContext
        {
            public ChatStatus ErrorKind;
            public ChatResponseContext Response;

            /// <summary>
            /// Applies the status chosen from the reply code in RequestAnswer.
            /// </summary>
            public void ApplyError()
            {
                Response.State.Owner.FinishAnswer(Response.State.Message, ErrorKind);
            }
        }

        private sealed partial class ChatTaskContext
        {
            public AiChatViewModel Owner;
            public string Text;
            public IntentMessage Message;
            /// <summary>
            /// These three delegates are created on first need and reused; each ends in
            /// FinishAnswer on the UI thread.
            /// </summary>
            public Action OnKeywordMatched;
            public Action OnFinished;
            public Action OnFailed;

            /// <summary>
            /// A question equal to a local keyword is refused here, without asking the service;
            /// any other is sent. Input comes back once the answer is complete.
            /// </summary>
            public void Run()
            {
                try
                {
                    // The keyword check comes first, so a refused question never reaches the
                    // service.
                    if (Owner.MatchesLocalKeywords(Text))
                    {
                        OnKeywordMatched = OnKeywordMatched ?? RefuseKeyword;
                        WindowDocker.PostToUi(OnKeywordMatched);
                        return;
                    }

                    Owner.RequestAnswer(Text, Message);
                    // Posted after every return from RequestAnswer, including the early returns
                    // that already posted their own FinishAnswer. The second call only re-enables
                    // input and keeps the status.
                    OnFinished = OnFinished ?? Finish;
                    WindowDocker.PostToUi(OnFinished);
                }
                catch (Exception ex)
                {
                    ProcessHelper.LogError(ex);
                    OnFailed = OnFailed ?? ShowNetError;
                    WindowDocker.PostToUi(OnFailed);
                }
            }

            private void RefuseKeyword()
            {
                Owner.FinishAnswer(Message, ChatStatus.Taboowords);
            }

            /// <summary>
            /// Input comes back; a bubble still thinking got no usable reply.
            /// </summary>
            private void Finish()
            {
                // A bubble still thinking here got no chunks, so it is set to None. A bubble in an
                // error state keeps that state.
                Owner.FinishAnswer(Message, Message.Status == ChatStatus.Thinking ? ChatStatus.None : Message.Status);
            }

            /// <summary>
            /// The failed bubble keeps the question, which a retry sends again.
            /// </summary>
            private void ShowNetError()
            {
                // Replaces any partial text with the question, which OnRetry later reads back from
                // Msg.
                Message.Msg = Text;
                Owner.FinishAnswer(Message, ChatStatus.NetError);
            }
        }
    }
}
