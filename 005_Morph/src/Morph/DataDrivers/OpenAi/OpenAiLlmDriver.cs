/*
 * Sends chat-completion and model-list requests to an OpenAI-style HTTP API described by a
 * connector, in both a plain and an Azure variant. The constructor creates one HttpClient, adds
 * the Azure api-key header when needed, and wraps the client in a request service. That service's
 * auth step sends no Authorization header for Azure and uses GetApiKey as a bearer token provider
 * otherwise. BuildUrl and GetBaseUrl turn the connector's base URL into endpoint URLs.
 * CreateCompletion builds a system message and a user message that holds the prompt text plus any
 * base64-encoded attachments, and CheckConnection runs a tiny completion to prove the setup works.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Integrators;
using Newtonsoft.Json.Linq;

namespace Morph.DataDrivers.OpenAi
{
    /// <summary>
    /// Owns the HttpClient it creates; dispose the driver to release it, after which the request
    /// service is left holding a disposed client.
    /// </summary>
    public class OpenAiLlmDriver : IDisposable
    {
        private readonly OpenAiDataConnectorBase connector;
        /// <summary>
        /// Not readonly because Dispose sets it to null.
        /// </summary>
        private HttpClient httpClient;
        private readonly IntegratorRequestService requestService;

        public OpenAiLlmDriver(OpenAiDataConnectorBase connector)
        {
            this.connector = connector ?? throw new ArgumentNullException("connector");
            httpClient = new HttpClient();
            // Headers go onto the client before the request service wraps it, so the Azure api-key
            // header rides on every request the service sends.
            ConfigureHeaders(httpClient, this.connector);
            requestService = IntegratorRequestService.ForClient(httpClient)
                .ConfigureAuth(auth =>
                {
                    // Azure is authenticated by the api-key default header added in
                    // ConfigureHeaders, so no Authorization header is added here.
                    if (IsAzure())
                    {
                        auth.NoAuthorization();
                        return;
                    }

                    // GetApiKey is passed as a provider, so the key is read from the connector
                    // when the provider is called rather than copied now.
                    auth.UseBearerTokenProvider(GetApiKey);
                }).WithThrottle(connector.Throttle.Value).UsingFallbackRetryStrategy(2000, 1000, 3)
                .WithErrorService(new ApiExceptionFactory());
        }

        /// <summary>
        /// Decided by runtime type, so any subclass of AzureOpenAiDataConnector also counts as
        /// Azure.
        /// </summary>
        private bool IsAzure()
        {
            return connector is AzureOpenAiDataConnector;
        }

        /// <summary>
        /// Throws for an Azure connector with a blank key, so an Azure driver with no key fails at
        /// construction rather than on the first request; other connectors get no extra header.
        /// </summary>
        private static void ConfigureHeaders(HttpClient client, OpenAiDataConnectorBase dataConnector)
        {
            if (dataConnector is AzureOpenAiDataConnector)
            {
                if (string.IsNullOrWhiteSpace(dataConnector.ApiKey))
                {
                    throw new Exception("Azure OpenAI API key is required.");
                }

                client.DefaultRequestHeaders.Add("api-key", dataConnector.ApiKey);
            }
        }

        /// <summary>
        /// Requires a model name, then sends a short prompt and treats a null response or an empty
        /// choices array as failure; request errors propagate from CreateCompletion.
        /// </summary>
        public async Task CheckConnection(CancellationToken cancellationToken)
        {
            if (string.IsNullOrWhiteSpace(connector.ModelName))
            {
                // Non-Azure connectors get the local-model wording and Azure connectors get the
                // cloud-model wording.
                throw new Exception(!IsAzure()
                    ? "The name of LLM model should be specified if you check connection to a local model."
                    : "The name of AI Model should be specified if you check connection to a cloud model.");
            }

            ChatCompletionResponse chatCompletionResponse;
            // Passes 8 as the maximum length and no attachments.
            chatCompletionResponse = await CreateCompletion("You are the LLM Model verifying, if connection is correct",
                "Do you understand my instructions?", 8, null, cancellationToken);
            // The null-conditional also turns a null response into the no-completion error.
            if (chatCompletionResponse?.Choices == null || chatCompletionResponse.Choices.Length == 0)
            {
                throw new Exception("The request to LLM returned no completion.");
            }
        }

        private string GetCompletionsUrl()
        {
            return BuildUrl("chat/completions");
        }

        private string GetModelsUrl()
        {
            return BuildUrl("models");
        }

        private string BuildUrl(string relativePath)
        {
            // Empty or whitespace-only base URLs are rejected here; GetBaseUrl on its own only
            // rejects null.
            if (string.IsNullOrWhiteSpace(connector.BaseUrl))
            {
                throw new Exception("OpenAI connector has invalid base URL.");
            }

            return new Uri(new Uri(GetBaseUrl(connector).TrimEnd('/') + "/"), relativePath).ToString();
        }

        /// <summary>
        /// Trims trailing slashes, then for Azure appends /openai unless the URL already ends with
        /// it in any letter case, so base/ and base/openai/ both become base/openai and
        /// chat/completions resolves under it.
        /// </summary>
        private static string GetBaseUrl(OpenAiDataConnectorBase dataConnector)
        {
            string trimmed = dataConnector.BaseUrl?.TrimEnd('/');
            if (trimmed == null)
            {
                throw new Exception("OpenAI connector has invalid base URL.");
            }

            string url = trimmed;
            if (dataConnector is AzureOpenAiDataConnector && !url.EndsWith("/openai", StringComparison.OrdinalIgnoreCase))
            {
                url += "/openai";
            }

            return url;
        }

        public async Task<List<string>> GetAvailableModels(CancellationToken token)
        {
            // GETs the models endpoint and reads the whole reply as a JObject.
            JObject root = await requestService.GetRequest(GetModelsUrl()).Execute<JObject>(token);
            // The JSONPath collects the id of each entry in the data array; a reply without data
            // yields an empty list.
            return root.SelectTokens("data[*].id").Select((JToken item) => item.Value<string>()).ToList();
        }

        public async Task<ChatCompletionResponse> CreateCompletion(string system, string user, int? maximumLength,
            string[] attachmentPaths, CancellationToken token)
        {
            // Whitespace-only prompts count as missing, and both checks throw
            // ArgumentNullException even for non-null empty text.
            if (string.IsNullOrWhiteSpace(system))
            {
                throw new ArgumentNullException("system", "The system prompt value cannot be null or empty.");
            }

            if (string.IsNullOrWhiteSpace(user))
            {
                throw new ArgumentNullException("user", "The user prompt value cannot be null or empty.");
            }

            // The user message content is an array of parts: the prompt text first, then one part
            // per attachment in the given order.
            JArray userContent = new JArray();
            userContent.Add(new JObject
            {
                {
                    "type",
                    "text"
                },
                {
                    "text",
                    user
                }
            });
            // Each attachment is read fully into memory and encoded before the next one is
            // handled.
            if (!CollectionUtil.IsListNullOrEmpty(attachmentPaths) && attachmentPaths != null)
            {
                foreach (string path in attachmentPaths)
                {
                    // The kind picks the part shape: images become image_url parts, and everything
                    // else becomes file parts.
                    var detected = DetectMimeType(path);
                    string mimeType = detected.Item1;
                    AttachmentKind kind = detected.Item2;
                    string base64 = await EncodeFileToBase64(path, token);
                    switch (kind)
                    {
                        case AttachmentKind.Image:
                            // Images are embedded inline as a data URL of the form
                            // data:mime;base64,payload.
                            userContent.Add(new JObject
                            {
                                {
                                    "type",
                                    "image_url"
                                },
                                {
                                    "image_url",
                                    new JObject
                                    {
                                        {
                                            "url",
                                            "data:" + mimeType + ";base64," + base64
                                        }
                                    }
                                }
                            });
                            break;
                        case AttachmentKind.Text:
                        {
                            // The file part carries the name without its extension, plus the same
                            // data URL form used for images.
                            string fileNameWithoutExtension =
                                NixBasedPathUtil.GetFileNameWithoutExtension(path);
                            userContent.Add(new JObject
                            {
                                {
                                    "type",
                                    "file"
                                },
                                {
                                    "file",
                                    new JObject
                                    {
                                        {
                                            "filename",
                                            fileNameWithoutExtension
                                        },
                                        {
                                            "file_data",
                                            "data:" + mimeType + ";base64," + base64
                                        }
                                    }
                                }
                            });
                            break;
                        }
                        default:
                            // Reached only if AttachmentKind gains a value other than Image or
                            // Text.
                            throw new ArgumentOutOfRangeException($"Unexpected file kind {kind}");
                    }
                }
            }

            // The system message content is a plain string, while the user message content is the
            // parts array built above.
            JArray messages = new JArray
            {
                new JObject
                {
                    {
                        "role",
                        "system"
                    },
                    {
                        "content",
                        system
                    }
                },
                new JObject
                {
                    {
                        "role",
                        "user"
                    },
                    {
                        "content",
                        userContent
                    }
                }
            };
            // The body sends only the model name and the messages.
            JObject body = new JObject
            {
                {
                    "model",
                    connector.ModelName
                },
                {
                    "messages",
                    messages
                }
            };
            // The body is POSTed as JSON and the reply is deserialized into
            // ChatCompletionResponse.
            return await requestService.PostRequest(GetCompletionsUrl()).WithBody(new JsonCommand(body))
                .Execute<ChatCompletionResponse>(token);
        }

        /// <summary>
        /// Maps a lowercase extension to a MIME type and kind. PDFs and Office documents count as
        /// Text and go out as file parts. Unknown or missing extensions fall back to text/plain, so
        /// every file is sent; for example, Photo.PNG gives image/png as Image.
        /// </summary>
        private static (string, AttachmentKind) DetectMimeType(string path)
        {
            // Lowercasing makes the match case-insensitive, and a null extension falls to the
            // default case.
            string extension = FileSystemUtil.SafeGetExtension(path)?.ToLowerInvariant();
            switch (extension)
            {
                case ".jpg":
                case ".jpeg":
                    return ("image/jpeg", AttachmentKind.Image);
                case ".png":
                    return ("image/png", AttachmentKind.Image);
                case ".gif":
                    return ("image/gif", AttachmentKind.Image);
                case ".webp":
                    return ("image/webp", AttachmentKind.Image);
                case ".pdf":
                    return ("application/pdf", AttachmentKind.Text);
                case ".c":
                    return ("text/x-c", AttachmentKind.Text);
                case ".cpp":
                    return ("text/x-c++", AttachmentKind.Text);
                case ".cs":
                    return ("text/x-csharp", AttachmentKind.Text);
                case ".css":
                    return ("text/css", AttachmentKind.Text);
                case ".doc":
                    return ("application/msword", AttachmentKind.Text);
                case ".docx":
                    return ("application/vnd.openxmlformats-officedocument.wordprocessingml.document", AttachmentKind.Text);
                case ".go":
                    return ("text/x-golang", AttachmentKind.Text);
                case ".html":
                    return ("text/html", AttachmentKind.Text);
                case ".java":
                    return ("text/x-java", AttachmentKind.Text);
                case ".js":
                    return ("application/javascript", AttachmentKind.Text);
                case ".json":
                    return ("application/json", AttachmentKind.Text);
                case ".md":
                    return ("text/markdown", AttachmentKind.Text);
                case ".php":
                    return ("text/x-php", AttachmentKind.Text);
                case ".pptx":
                    return ("application/vnd.openxmlformats-officedocument.presentationml.presentation", AttachmentKind.Text);
                case ".py":
                    return ("text/x-python", AttachmentKind.Text);
                case ".rb":
                    return ("text/x-ruby", AttachmentKind.Text);
                case ".sh":
                    return ("application/x-sh", AttachmentKind.Text);
                case ".tex":
                    return ("text/x-tex", AttachmentKind.Text);
                case ".ts":
                    return ("application/x-typescript", AttachmentKind.Text);
                case ".txt":
                    return ("text/plain", AttachmentKind.Text);
                default:
                    return ("text/plain", AttachmentKind.Text);
            }
        }

        /// <summary>
        /// Opens the file for asynchronous shared reading and copies it into memory before
        /// encoding, so the whole file is held in memory; base64 grows it by a third, so a
        /// 3000-byte file becomes 4000 characters.
        /// </summary>
        public static async Task<string> EncodeFileToBase64(string filePath, CancellationToken token)
        {
            int bufferSize = 4096;
            using FileStream source = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read,
                bufferSize, true);
            using MemoryStream memoryStream = new MemoryStream();
            await source.CopyToAsync(memoryStream, bufferSize, token);
            return Convert.ToBase64String(memoryStream.ToArray());
        }

        /// <summary>
        /// Safe to call twice, since the null check skips a client that is already released.
        /// </summary>
        public void Dispose()
        {
            httpClient?.Dispose();
            httpClient = null;
        }

        /// <summary>
        /// The query arguments are ignored; the key always comes from the connector.
        /// </summary>
        private string GetApiKey(QueryArgs args)
        {
            return connector.ApiKey;
        }

        /// <summary>
        /// Chooses which JSON part shape CreateCompletion writes for an attachment.
        /// </summary>
        private enum AttachmentKind
        {
            Image = 0,
            Text = 1
        }
    }
}
