// Replacement for the app's Qiniu cloud-storage wrapper: uploads a file to the media store under a new key and downloads from it, over the engine's HttpClient
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using UnityEngine;

public class OnUpFinished : EventArgs
{
	public string key;
}

public class OnUpProgress : EventArgs
{
	public float progressPercent;
}

public class OnFailure : EventArgs
{
	public int StatusCode;
	public string Error;
}

public class OnDownloadFinished : EventArgs
{
	public byte[] rawBytes;
	public Texture2D texture;
}

public class OnDownloadProgress : EventArgs
{
	public float progressPercent;
}

// One transfer at a time; its events are raised on the frame loop.
public class QiniuInterface
{
	public event EventHandler<OnUpFinished> UpFinished;
	public event EventHandler<OnUpProgress> UpProgress;
	public event EventHandler<OnFailure> UpFailure;
	// there is no upload token to fetch here, so this is never raised
	public event Action<string> GetTokenFailed;
	public event EventHandler<OnDownloadFinished> DownloadFinished;
	public event EventHandler<OnDownloadProgress> DownloadProgress;
	public event EventHandler<OnFailure> DownloadFailure;

	private TimeSpan timeOut = TimeSpan.FromSeconds (60);
	private CancellationTokenSource cancel;
	private bool stopped;

	// the callers set it just after starting the transfer: it counts from when it is set
	public TimeSpan TimeOutLength
	{
		get { return timeOut; }
		set {
			timeOut = value;
			if (cancel != null) {
				cancel.CancelAfter (value);
			}
		}
	}

	// PUT the file to <the storage host of typeName><new key>; typeName is a MimiContentType name (else the Other host)
	public void PutFileToQiniu (string localPath, string typeName, string suffix)
	{
		MimiContentType type;
		if (!Enum.TryParse (typeName, out type)) {
			type = MimiContentType.Other;
		}
		string key = Guid.NewGuid ().ToString ("N") + suffix;
		var url = new Uri (MMUtils._MPath.Get_StorageUrl (type) + key);
		Transfer (HttpMethod.Put, url, localPath,
			bytes => {
				if (UpProgress != null) {
					UpProgress (this, new OnUpProgress { progressPercent = 100 });
				}
				if (UpFinished != null) {
					UpFinished (this, new OnUpFinished { key = key });
				}
			},
			failure => {
				if (UpFailure != null) {
					UpFailure (this, failure);
				}
			});
	}

	// GET the url; the texture is made when the bytes are an image
	public void DownloadFile (Uri url)
	{
		Transfer (HttpMethod.Get, url, null,
			bytes => {
				var texture = new Texture2D (2, 2);
				if (!texture.LoadImage (bytes)) {
					texture = null;
				}
				if (DownloadProgress != null) {
					DownloadProgress (this, new OnDownloadProgress { progressPercent = 100 });
				}
				if (DownloadFinished != null) {
					DownloadFinished (this, new OnDownloadFinished { rawBytes = bytes, texture = texture });
				}
			},
			failure => {
				if (DownloadFailure != null) {
					DownloadFailure (this, failure);
				}
			});
	}

	// cancels the transfer: none of its events is raised
	public void Stop ()
	{
		stopped = true;
		if (cancel != null) {
			cancel.Cancel ();
		}
	}

	private void Transfer (HttpMethod method, Uri url, string localPath, Action<byte[]> finished, Action<OnFailure> failed)
	{
		stopped = false;
		cancel = new CancellationTokenSource (timeOut);
		CancellationToken token = cancel.Token;
		EngineLoop.BeginRequest ();
		System.Threading.Tasks.Task.Run (async () => {
			Action result;
			try {
				// a file URI (content kept on the phone) is read from disk, as the wrapper's web client reads it
				if (url.IsFile) {
					byte[] local = File.ReadAllBytes (url.LocalPath);
					result = () => finished (local);
				} else {
					var message = new HttpRequestMessage (method, url);
					if (localPath != null) {
						message.Content = new ByteArrayContent (File.ReadAllBytes (localPath));
					}
					using (HttpResponseMessage answer = await EngineLoop.Http.SendAsync (message, token)) {
						byte[] body = await answer.Content.ReadAsByteArrayAsync (token);
						var failure = new OnFailure { StatusCode = (int)answer.StatusCode, Error = answer.ReasonPhrase };
						if (answer.IsSuccessStatusCode) {
							result = () => finished (body);
						} else {
							result = () => failed (failure);
						}
					}
				}
			} catch (OperationCanceledException) when (token.IsCancellationRequested) {
				result = () => failed (new OnFailure { StatusCode = 408, Error = "timed out" });
			} catch (Exception e) {
				result = () => failed (new OnFailure { StatusCode = -1, Error = e.Message });
			}
			EngineLoop.Post (() => {
				try {
					if (!stopped) {
						result ();
					}
				} finally {
					EngineLoop.EndRequest ();
				}
			});
		});
	}
}
