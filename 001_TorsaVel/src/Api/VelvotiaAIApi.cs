/*
 * Sends text and image generation requests to the AI service, then turns the JSON replies into
 * tuples: a success flag, a result or error text and a credit cost. Each public method builds a
 * form-encoded POST to an endpoint under Globals.AI_URL and attaches the Email and Pass from the
 * shared AppState. The image methods then hand the reply's image field to one of two private
 * savers, which write the file under Globals.GetDataPath() and return its path. Cancellation is
 * rethrown to the caller, while every other exception becomes a failure tuple carrying the
 * exception message.
 */
using Newtonsoft.Json.Linq;
using TorsaVel.Classes;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Threading;
using System.IO;

namespace TorsaVel.Api
{
    public class VelvotiaAIApi
    {
        /// <summary>
        /// One HttpClient handles every call here: the form POSTs to the AI endpoints and the plain
        /// GETs in DownloadImage and GetImageBase64Async.
        /// </summary>
        private HttpClient _client;
        /// <summary>
        /// Email and Pass are read from this state each time a request is built, so a change to the
        /// state applies to the next call.
        /// </summary>
        private AppState _appState;
        public VelvotiaAIApi(AppState appState, HttpClient httpClient)
        {
            _appState = appState;
            _client = httpClient;
        }
        /// <summary>
        /// On a non-success status the second item holds the raw response body, not a title, and
        /// credits is 0.
        /// </summary>
        public async Task<(bool success, string response, int credits)> ReWriteTitle(string title, string textAIModel, CancellationToken token = default)
        {
            string uri = Globals.AI_URL + "writeTitle";
            var request = new HttpRequestMessage(HttpMethod.Post, uri);
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            // The account credentials go in the form body next to the inputs on every request, not
            // in a header.
            request.Content = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    { "title", title },
                    { "textAIModel", textAIModel },
                    { "email", _appState.Email },
                    { "pass", _appState.Pass },
                });

            try
            {
                HttpResponseMessage response = await _client.SendAsync(request, token);
                if (response.IsSuccessStatusCode)
                {
                    JObject json = JObject.Parse(await response.Content.ReadAsStringAsync(token));
                    // If the reply has no title field, the null-forgiving access throws
                    // NullReferenceException, and the general catch below turns it into a failure
                    // tuple.
                    string generatedTitle = json["title"]!.ToString();
                    // JToken is IConvertible, and Convert.ToInt32 returns 0 for a null object, so
                    // a reply without cost reports 0 credits instead of failing.
                    int cost = Convert.ToInt32(json["cost"]);

                    return (true, generatedTitle, cost);
                }
                else
                {
                    string reason = await response.Content.ReadAsStringAsync(token);
                    return (false, reason, 0);
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown rather than reported as a failure, so the caller can
                // tell a cancelled call from a failed one.
                throw;
            }
            catch (Exception ex)
            {
                // Network, parse and conversion errors all end here, and only the exception
                // message reaches the caller.
                return (false, ex.Message, 0);
            }
        }
        /// <summary>
        /// Works exactly like ReWriteTitle, but it sends and reads the description field.
        /// </summary>
        public async Task<(bool success, string response, int credits)> ReWriteDescription(string description, string textAIModel, CancellationToken token = default)
        {
            string uri = Globals.AI_URL + "writeDescription";
            var request = new HttpRequestMessage(HttpMethod.Post, uri);
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            request.Content = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    { "description", description },
                    { "textAIModel", textAIModel },
                    { "email", _appState.Email },
                    { "pass", _appState.Pass },
                });

            try
            {
                HttpResponseMessage response = await _client.SendAsync(request, token);
                if (response.IsSuccessStatusCode)
                {
                    JObject json = JObject.Parse(await response.Content.ReadAsStringAsync(token));
                    string generatedDescription = json["description"]!.ToString();
                    int cost = Convert.ToInt32(json["cost"]);

                    return (true, generatedDescription, cost);
                }
                else
                {
                    string reason = await response.Content.ReadAsStringAsync(token);
                    return (false, reason, 0);
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                return (false, ex.Message, 0);
            }
        }
        /// <summary>
        /// The result order is success, then the image file path or an error text, then title,
        /// description and cost; on failure title and description are empty strings.
        /// </summary>
        public async Task<(bool, string, string, string, int)> GenImageWithTitleDesc(string imagePrompt, string imageStyle, string imageRatio, string textAIModel, string imageAIModel, CancellationToken token = default)
        {
            string uri = Globals.AI_URL + "genImageWithTitleDesc";
            var request = new HttpRequestMessage(HttpMethod.Post, uri);
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            request.Content = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    { "prompt", imagePrompt },
                    { "imageStyle", imageStyle },
                    { "imageRatio", imageRatio },
                    { "textAIModel", textAIModel },
                    { "imageAIModel", imageAIModel },
                    { "email", _appState.Email},
                    { "pass", _appState.Pass },
                });

            try
            {
                HttpResponseMessage response = await _client.SendAsync(request, token);
                if (response.IsSuccessStatusCode)
                {
                    JObject json = JObject.Parse(await response.Content.ReadAsStringAsync(token));

                    string title = json["title"]!.ToString();
                    string description = json["description"]!.ToString();
                   
                    // The reply's image field holds base64 image data for this model name and an
                    // image URL for every other model, so it picks the matching saver.
                    if(imageAIModel == "GPT_Image_1")
                    {
                        string base64Image = json["image"]!.ToString();
                        var (isSaved, imageFilePath) = await SaveImageFromBase64(base64Image, token);

                        // If saving fails, the success flag is false and the path slot holds the
                        // save error, but title, description and cost are still returned from the
                        // reply.
                        return (isSaved, imageFilePath!, title, description, Convert.ToInt32(json["cost"]));
                    }
                    else
                    {
                        string url = json["image"]!.ToString();
                        var (isDownloaded, imageFilePath) = await DownloadImage(url, token);

                        return (isDownloaded, imageFilePath!, title, description, Convert.ToInt32(json["cost"]));
                    }
                }
                else
                {
                    string reason = await response.Content.ReadAsStringAsync(token);
                    return (false, reason, "", "", 0);
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                return (false, ex.Message, "", "", 0);
            }
        }
        /// <summary>
        /// Fetches the image at url and stores it under the data path, returning (true, path) or
        /// (false, error text).
        /// </summary>
        private async Task<(bool, string)> DownloadImage(string url, CancellationToken token)
        {
            var filePath = Globals.GetDataPath();

            // This directory step sits outside the try, so an exception here leaves the method,
            // and the calling method's general catch handles it.
            if(!Directory.Exists(filePath))
            {
                Directory.CreateDirectory(filePath);
            }

            try
            {
                HttpResponseMessage response = await _client.GetAsync(url, token);
                if (response.IsSuccessStatusCode)
                {
                    var imageBytes = await response.Content.ReadAsByteArrayAsync();
                    string fileNameWithoutExt = Path.GetFileNameWithoutExtension(new Uri(url).LocalPath);
                    string fileExtension = Path.GetExtension(new Uri(url).LocalPath).ToLowerInvariant();
                    string guid = Guid.NewGuid().ToString();

                    // A GUID is appended so repeated downloads of the same URL never overwrite
                    // each other, giving for example cat-<guid>.png.
                    filePath = Path.Combine(filePath, $"{fileNameWithoutExt}-{guid}{fileExtension}");

                    await File.WriteAllBytesAsync(filePath, imageBytes);

                    return (true, filePath!);
                }
                else
                {
                    // On a failed GET the body text is returned in the path slot, so the caller
                    // reports it as the error.
                    string reason = await response.Content.ReadAsStringAsync();
                    return (false, reason);
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                return (false, ex.Message);
            }
        }
        /// <summary>
        /// Decodes the image data and writes it as a new file, returning (true, path) or (false,
        /// error text).
        /// </summary>
        private async Task<(bool, string)> SaveImageFromBase64(string base64Image, CancellationToken token)
        {
            try
            {
                var filePath = Globals.GetDataPath();

                if (!Directory.Exists(filePath))
                {
                    Directory.CreateDirectory(filePath);
                }

                // Invalid base64 throws FormatException, which the catch below turns into (false,
                // message).
                byte[] imageBytes = Convert.FromBase64String(base64Image);
                // The extension is always .png, because the decoded bytes are written without
                // checking their actual format.
                string fileExtension = ".png";
                string guid = Guid.NewGuid().ToString();

                filePath = Path.Combine(filePath, $"image-{guid}{fileExtension}");

                await File.WriteAllBytesAsync(filePath, imageBytes, token);
                return (true, filePath);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                return (false, ex.Message);
            }
        }
        /// <summary>
        /// Sends an existing image so the service can produce a new one; the second result item is
        /// the saved file path on success or an error text otherwise.
        /// </summary>
        public async Task<(bool success, string response, int credits)> AnalyzeAndCreateUniqueImage(string imagePath, string imageRatio, string imageStyle, string imageAIModel, CancellationToken token = default)
        {
            string uri = Globals.AI_URL + "genUniqueImage";
            var req = new HttpRequestMessage(HttpMethod.Post, uri);
            req.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            try
            {
                // imagePath is fetched with the HttpClient, so it must be a URI the client can
                // GET, and a failed fetch lands in the general catch before any POST is sent.
                var imageBase64 = await GetImageBase64Async(imagePath, token);
                var imageType = GetMimeTypeFromUrl(imagePath);

                var values = new Dictionary<string, string>
                {
                    { "base64Image" , imageBase64},
                    { "imageType" , imageType },
                    { "imageRatio" , imageRatio },
                    { "imageStyle" , imageStyle },
                    { "imageAIModel" , imageAIModel },
                    { "email", _appState.Email},
                    { "pass", _appState.Pass }
                };

                // The base64 image is URL-encoded into the form body, so the request body grows
                // with the image size.
                req.Content = new FormUrlEncodedContent(values);

                HttpResponseMessage response = await _client.SendAsync(req, token);
                if (response.IsSuccessStatusCode)
                {
                    string responseContent = await response.Content.ReadAsStringAsync(token);
                    var json = JObject.Parse(responseContent);
                  
                    // Uses the same model-based choice between base64 data and an image URL as
                    // GenImageWithTitleDesc.
                    if(imageAIModel == "GPT_Image_1")
                    {
                        var base64Image = json["image"]!.ToString();
                        var (isSaved, imageFilePath) = await SaveImageFromBase64(base64Image, token);

                        // As in the title and description method, a failed save still passes on
                        // the cost that the reply reported.
                        return (isSaved, imageFilePath!, Convert.ToInt32(json["cost"]));
                    }
                    else
                    {
                        var imageUrl = json["image"]!.ToString();
                        var (isDownloaded, imageFilePath) = await DownloadImage(imageUrl, token);

                        return (isDownloaded, imageFilePath!, Convert.ToInt32(json["cost"]));
                    }

                }
                else
                {
                    string reason = await response.Content.ReadAsStringAsync(token);

                    return (false, reason, 0);
                }
            } 
            catch(OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                return (false, ex.Message, 0);
            }
        }
        /// <summary>
        /// Throws on a non-success status or a network error, and the caller catches it; it does
        /// not return a failure value.
        /// </summary>
        private async Task<string> GetImageBase64Async(string imageUrl, CancellationToken token)
        {
            byte[] imageBytes = await _client.GetByteArrayAsync(imageUrl, token);

            return Convert.ToBase64String(imageBytes);
        }
        /// <summary>
        /// Maps the extension case-insensitively: photo.JPG gives .jpg and then image/jpeg, while
        /// an unknown extension such as .webp gives application/octet-stream.
        /// </summary>
        private string GetMimeTypeFromUrl(string url)
        {
            string extension = Path.GetExtension(url).ToLowerInvariant();

            return extension switch
            {
                ".jpg" or ".jpeg" => "image/jpeg",
                ".png" => "image/png",
                ".gif" => "image/gif",
                _ => "application/octet-stream"
            };
        }
    }
}
