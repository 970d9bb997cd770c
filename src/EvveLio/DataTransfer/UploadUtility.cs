/*
 * Uploads one file to an S3 bucket on a background thread, reporting progress through an event and
 * the outcome through an IAsyncResult. BeginUpload starts Execute, which sends files of at most
 * 7.5 MB with one PutObject and queues larger ones as 5 MB part requests. Worker invokers dequeue
 * and upload those parts while the calling thread polls until it holds one response per part, then
 * completes the upload with their ETags. After an S3 error the code fetches fresh credentials and
 * swaps a new client into the shared _currentClient field. A worker's error is kept in its
 * LastException, which the waiting thread rethrows; shutdown then aborts the worker threads and
 * the multipart upload.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;
using Amazon;
using Amazon.S3;
using Amazon.S3.Util;
using Amazon.S3.Model;
using EvveLio.Request.RequestObjects;
using Amazon.Runtime;
using VSS;
using System.Collections.Generic;
using System.Linq;
using MellaTix.Utilities;
using MyUploadPartRequest = EvveLio.DataTransfer.UploadUtility.UploadPartRequest;


namespace EvveLio.DataTransfer
{
	[ComVisible(false)]
	public class UploadUtility
	{		
		/// <summary>
		/// Execute's loop queues one part per step of this size; a 12 MB file gives parts 1 to 3 at
		/// positions 0, 5 MB and 10 MB.
		/// </summary>
		private const long PART_SIZE = 5 * 1024 * 1024; // 5 MB	
		
		private string _accessToken = null;
		private string _tokenSecret = null;
		private long _userId;

		private long _contentLength = 0;
		/// <summary>
		/// Every part's progress increments are summed here with Interlocked, and the sum is
		/// reported as the running total.
		/// </summary>
		private long _totalTransferredBytes;
		/// <summary>
		/// Shared by every worker and replaced whenever credentials are refreshed. Workers read it
		/// under GET_CREDS_LOCK, and the code that replaces it first locks the current instance.
		/// </summary>
		public AmazonS3Client _currentClient = null;
		private int _threadCount = 0;
		/// <summary>
		/// Environment.TickCount when a worker last swapped in a new client. A worker fetches new
		/// credentials only if more than 10,000 ms have passed since then; otherwise it retries
		/// with whatever client is current.
		/// </summary>
		private long _lastNewClientTickTime;
		
		private Thread[] _threadPool = null;
		private UploadPartInvoker[] _invokers = null;

		/// <summary>
		/// Each client that a failing worker or the completion step creates is added here.
		/// </summary>
		private List<AmazonS3Client> amazonClients = new List<AmazonS3Client>();

		/// <summary>
		/// Set once the queue is filled. startThreadPool caps the worker count by it, and
		/// waitForAllThreadsToComplete waits until the response count equals it.
		/// </summary>
		private int _totalNumberOfParts = 0;
		private Queue<MyUploadPartRequest> _partsToUpload = new Queue<MyUploadPartRequest>();
		private List<UploadPartResponse> _uploadResponses = new List<UploadPartResponse>();		

		private readonly object COUNTER_LOCK = new object();
		/// <summary>
		/// Held by workers while they dequeue, so no two workers take the same part.
		/// </summary>
		private readonly object QUEUE_ACECSS_LOCK = new object();
		/// <summary>
		/// Guards _uploadResponses and is the monitor that the waiting thread polls and that
		/// failing workers pulse.
		/// </summary>
		private readonly object WAIT_FOR_COMPLETION_LOCK = new object();
		/// <summary>
		/// Serializes reading _currentClient and each worker's decision to fetch new credentials.
		/// </summary>
		private readonly object GET_CREDS_LOCK = new object();

		private IFileAccessor _fileAccessor;
		private string _filePath;
		private MultiPartAsyncResult asyncResult;
		private string _resourceKey;
		private string _bucketName;
		private string _uploadId;
		private S3StorageClass _storageClass;
		private string _checksum;
		/// <summary>
		/// Set while a progress handler runs; a report that arrives meanwhile is dropped rather
		/// than queued.
		/// </summary>
		private volatile bool _runningProgressEvent;
		/// <summary>
		/// Set when a progress handler throws AbortUploadException; the waiting thread checks it on
		/// every poll.
		/// </summary>
		private volatile bool _abortRequested;

		public string bucketName { get { return _bucketName; } }
		public bool usedMultiParts { get; set; }

		public event EventHandler<UploadProgressEventArgs> UploadProgressChanged;

		/// <summary>
		/// Only stores settings. Without a supplied client it fetches credentials (last argument
		/// false) and builds the first client. The thread array made here is replaced in
		/// startThreadPool, where uploadThreadCount sets the worker count.
		/// </summary>
		public UploadUtility(string filePath, long size, string bucketName, string resourceKey, S3StorageClass storageClass, string accessToken, string tokenSecret, long userId, IFileAccessor fileAccessor, string checksum, int uploadThreadCount = 5, AmazonS3Client amazonClient = null)
		{
			_userId = userId;
			_checksum = checksum;
			_tokenSecret = tokenSecret;
			_contentLength = size;
			_storageClass = storageClass;
			_bucketName = bucketName;
			_resourceKey = resourceKey;
			_threadCount = uploadThreadCount;
			_fileAccessor = fileAccessor;
			_filePath = filePath;
			_threadPool = new System.Threading.Thread[5];
			this._accessToken = accessToken;
			if (amazonClient == null)
			{
				UploadCredentialsResponse creds = Client.getUploadCredentials(this._accessToken, tokenSecret, this._userId, false);
				_currentClient = newClient(creds);
			}
			else
			{
				_currentClient = amazonClient;
			}
		}

		/// <summary>
		/// An S3 client for the upload credentials, at the service URL of the S3ServiceUrl setting.
		/// </summary>
		internal static AmazonS3Client newClient(UploadCredentialsResponse creds)
		{
			// Uses path-style addressing and a fixed us-east-1 signing region. A non-empty
			// S3ServiceUrl setting sets ServiceURL; otherwise the US East 1 region endpoint is
			// used.
			AmazonS3Config config = new AmazonS3Config() { ForcePathStyle = true, AuthenticationRegion = "us-east-1" };
			string serviceUrl = System.Configuration.ConfigurationManager.AppSettings["S3ServiceUrl"];
			if (!String.IsNullOrEmpty(serviceUrl)) config.ServiceURL = serviceUrl;
			else config.RegionEndpoint = Amazon.RegionEndpoint.USEast1;
			return new AmazonS3Client(new SessionAWSCredentials(creds.key_id, creds.secret_key, creds.token), config);
		}

		/// <summary>
		/// Returns at once; Execute does the work on a background thread. If that thread cannot
		/// start, the exception is stored and the handle signalled, so waiters wake and reading
		/// AsyncState rethrows the error.
		/// </summary>
		public IAsyncResult BeginUpload(AsyncCallback callback, object AsyncState)
		{			
			MultiPartAsyncResult asyncResult = new MultiPartAsyncResult();
			asyncResult.AsyncState = AsyncState;
			asyncResult.Callback = callback;
			// Kept in the field because Execute and the progress reports read it.
			this.asyncResult = asyncResult;

			try
			{
				Thread executionThread = new Thread(new ThreadStart(this.Execute)) 
					{ Name = "multipartuploadthread", IsBackground = true };
				executionThread.Start();
			}
			catch (Exception ex)
			{
				LoggerM.logException(ex, LoggerM.LogFile.UPLOADER);

				asyncResult.Exception = ex;
				asyncResult.SignalWaitHandle();
			}

			return asyncResult;
		}

		public void Execute()
		{
			try
			{
				// The threshold is 7,864,320 bytes. A 7 MB file goes in one PutObject, while an 8
				// MB file takes the multipart path as two queued parts.
				if (_contentLength <= 7.5 * 1024 * 1024) //single part upload
				{
					usedMultiParts = false;
					// When openNormal returns false, the body is read through the accessor's
					// stream instead of by path; the same flag decides this for every part.
					bool bytes = !_fileAccessor.openNormal(_filePath);

					// MD5Digest is the base64 form of the hex checksum's bytes, which S3 checks
					// against the received body.
					PutObjectRequest request = new PutObjectRequest() 
						{ AutoCloseStream = true, BucketName = this._bucketName, Key = this._resourceKey, StorageClass = this._storageClass, Timeout = TimeSpan.FromHours(4), MD5Digest = Convert.ToBase64String(EvveLio.Utilities.Hex.toBytes(this._checksum)) };

					if (bytes)
					{
						request.InputStream = this._fileAccessor.getFileStream(this._filePath);
					}
					else
					{
						request.FilePath = this._filePath;
					}

					request.StreamTransferProgress += new EventHandler<StreamTransferProgressArgs>(this.put_PutObjectProgressEvent);
					try
					{						
						this._currentClient.PutObject(request);
					}
					catch (AmazonS3Exception ex)
					{
						LoggerM.logException(ex, LoggerM.LogFile.UPLOADER);						
						UploadCredentialsResponse response = Client.getUploadCredentials(this._accessToken, this._tokenSecret, this._userId, true);
						this._currentClient = newClient(response);
						if (bytes)
						{
							request.InputStream.Position = 0;
						}

						this._currentClient.PutObject(request);
					}

					// Returning here skips the final signal at the end of Execute, so the callback
					// runs once.
					this.asyncResult.SignalWaitHandle();
					return;
				}
				else //multipart upload
				{
					this.usedMultiParts = true;
					int timeout = 4 * 60 * 60 * 1000; // 4 hours

					// The upload id returned here ties together the parts and the completion, and
					// it is stored so that shutdown can abort the upload.
					InitiateMultipartUploadRequest initRequest = new InitiateMultipartUploadRequest() { BucketName = this._bucketName, Key = this._resourceKey, StorageClass = this._storageClass };
					InitiateMultipartUploadResponse initResponse = this._currentClient.InitiateMultipartUpload(initRequest);
					this._uploadId = initResponse.UploadId;

					bool bytes = !_fileAccessor.openNormal(this._filePath);

					long filePosition = 0;                   
					try
					{
						// Part numbers start at 1, and the loop runs while the position is below
						// the length, so the part count is the length divided by 5 MB, rounded up.
						for (int i = 1; filePosition < this._contentLength; i++)
						{
							MyUploadPartRequest partRequest = new MyUploadPartRequest(bytes)
														  { BucketName = this._bucketName,
														  Key = this._resourceKey,
														  UploadId = initResponse.UploadId,
														  Timeout = TimeSpan.FromMilliseconds(timeout),
														  PartNumber = i,
														  PartSize = PART_SIZE,
														  FilePosition = filePosition,
														  FilePath = this._filePath };

							// Each part's progress increments feed the shared running total.
							partRequest.MyUploadPartProgressEvent += new EventHandler<MyUploadPartRequest.MyUploadPartProgressArgs>(this.uploadPartProgressEventCallBack);
							this._partsToUpload.Enqueue(partRequest);
							filePosition += PART_SIZE;
						}
						// Read before the workers start, because they begin dequeuing at once and
						// the queue count would shrink.
						this._totalNumberOfParts = this._partsToUpload.Count;

						this.startThreadPool();
					}
					catch (Exception ex)
					{
						LoggerM.logException(ex, LoggerM.LogFile.UPLOADER);

						throw;
					}
					try
					{
						// Returns when every part has a response, or throws a worker's error or an
						// AbortUploadException.
						this.waitForAllThreadsToComplete();
					}
					catch (Exception ex)
					{
						// The waiter is signalled with the error before shutdown runs; the return
						// skips the final signal.
						this.asyncResult.Exception = ex;
						this.asyncResult.SignalWaitHandle();
						this.shutdown(this._uploadId);

						return;
					}

					CompleteMultipartUploadRequest completeRequest = new CompleteMultipartUploadRequest() { BucketName = this._bucketName, Key = this._resourceKey, UploadId = initResponse.UploadId };
					// Each response supplies its part number and ETag, so the responses can be
					// gathered in the order the parts finished.
					completeRequest.AddPartETags(_uploadResponses);
					try
					{
						this._currentClient.CompleteMultipartUpload(completeRequest);
					}
					catch (AmazonS3Exception)
					{
						lock (this._currentClient) //await all msgs which are locked here from the other threads to shutdown before creating new client
						{
							UploadCredentialsResponse uploadCred = Client.getUploadCredentials(this._accessToken, this._tokenSecret, this._userId, true);
							{
								this._currentClient = newClient(uploadCred);
								amazonClients.Add(this._currentClient);
								this._currentClient.CompleteMultipartUpload(completeRequest);                   
							}
						}
					}
				}
			}
			catch (Exception exc)
			{
				// Any other failure is stored and logged, shutdown runs, and the handle is
				// signalled below.
				this.asyncResult.Exception = exc;
				LoggerM.logException(exc, LoggerM.LogFile.UPLOADER);

				this.shutdown(this._uploadId);
			}

			this.asyncResult.SignalWaitHandle();
		}
					
		private void put_PutObjectProgressEvent(object sender, StreamTransferProgressArgs e)
		{
			// A single-part upload reports no increment, only the SDK's cumulative bytes against
			// the total.
			OnUploadProgressChanged(0, e.TransferredBytes, e.TotalBytes);
		}

		private void startThreadPool()
		{
			// The worker count is the smaller of the configured count and the part count: with 5
			// threads and 3 parts, 3 workers start.
			int numberOfThreadsToCreate = _threadCount;
			if (_totalNumberOfParts < numberOfThreadsToCreate)
				numberOfThreadsToCreate = _totalNumberOfParts;
			
			_threadPool = new Thread[numberOfThreadsToCreate];
			_invokers = new UploadPartInvoker[numberOfThreadsToCreate];

			for (int i = 0; i < numberOfThreadsToCreate; ++i)
			{
				// Each worker has its own invoker, whose LastException the waiting thread polls.
				UploadPartInvoker invoker = new UploadPartInvoker(this);
				_invokers[i] = invoker;

				Thread thread = new Thread(new ThreadStart(_invokers[i].Execute));
				thread.Name = "Uploader: " + i;
				thread.IsBackground = true;
				_threadPool[i] = thread;
				thread.Start();
			}
		}

		/// <summary>
		/// Monitor.Wait releases the lock for up to 100 ms, so workers can add responses, and a
		/// failing worker's pulse wakes it early. Each round checks the abort flag and every
		/// invoker's LastException, and rethrows the first one found.
		/// </summary>
		private void waitForAllThreadsToComplete()
		{
			lock (WAIT_FOR_COMPLETION_LOCK)
			{
				while (_uploadResponses.Count != _totalNumberOfParts)
				{
					System.Threading.Monitor.Wait(WAIT_FOR_COMPLETION_LOCK, 100);
					if (_abortRequested) throw new AbortUploadException();
					foreach (UploadPartInvoker invoker in _invokers)
					{
						checkForLastException(invoker);
					}
				}
			}
		}

		/// <summary>
		/// Each pass aborts every live worker and ignores exceptions from Abort. Passes repeat
		/// while the previous pass found a live thread, up to _threadCount passes.
		/// </summary>
		private void shutdown(String uploadId)
		{
			bool didStop = true;
			for (int i = 0; didStop && i < _threadCount; ++i)
			{
				didStop = false;
				foreach (Thread thread in _threadPool)
				{
					try
					{
						if (thread.IsAlive)
						{
							thread.Abort();
							didStop = true;
						}
					}
					catch (Exception) { /* to be expected */ }
				}
			}

			try
			{
				// Asks S3 to abort the multipart upload; a failure here is only logged.
				AbortMultipartUploadRequest request = new AbortMultipartUploadRequest() { BucketName = this._bucketName, UploadId = this._uploadId, Key = this._resourceKey };
				_currentClient.AbortMultipartUpload(request);
			}
			catch (Exception ex)
			{
				LoggerM.logMessage("error trying to abort multipart upload for file: " + this._filePath, LoggerM.LogFile.UPLOADER);
				LoggerM.logException(ex, LoggerM.LogFile.UPLOADER);
			}
		}

		private void checkForLastException(UploadPartInvoker invoker)
		{
			if (invoker.LastException != null)
				throw invoker.LastException;
		}

		private void addResponse(UploadPartResponse response)
		{
			// Taken because the waiting thread reads the response count under the same lock.
			lock (WAIT_FOR_COMPLETION_LOCK)
			{
				_uploadResponses.Add(response);
			}
		}

		private void uploadPartProgressEventCallBack(object sender, MyUploadPartRequest.MyUploadPartProgressArgs e)
		{
			// A part's increment is added atomically, because several workers report at once. The
			// new running total is then reported against the whole file size.
			Interlocked.Add(ref _totalTransferredBytes, e.incrementTransferred);
			OnUploadProgressChanged(e.incrementTransferred, _totalTransferredBytes, this._contentLength);
		}

		protected void OnUploadProgressChanged(long incrementTransferred, long totalTransferred, long totalSize)
		{
			// The flag is read before the lock is taken, so a report that passes it at the same
			// moment as another waits on the lock instead of being dropped.
			if (_runningProgressEvent)
				return;

			lock (this)
			{				
				_runningProgressEvent = true;
				if (UploadProgressChanged != null)
				{
					try
					{
						UploadProgressChanged(this, new UploadProgressEventArgs(incrementTransferred, totalTransferred, totalSize, asyncResult.AsyncState));
					}
					catch (AbortUploadException)
					{
						// The waiting thread throws it and shuts every worker down; a worker
						// calling shutdown here would abort itself before the others.
						_abortRequested = true;
					}
				}

				_runningProgressEvent = false;
			}
		}

		/// <summary>
		/// An upload part request that turns the SDK's cumulative per-part progress into
		/// per-callback increments. The SDK routes a request by its class name, so the class keeps the name of the SDK's.
		/// </summary>
		internal class UploadPartRequest : Amazon.S3.Model.UploadPartRequest
		{
			/// <summary>
			/// Holds the TransferredBytes of the last report; the difference from the next report
			/// gives the increment.
			/// </summary>
			private long lastProgressTransferred = 0;
			public event EventHandler<MyUploadPartProgressArgs> MyUploadPartProgressEvent;
			/// <summary>
			/// True when the part is read through the accessor's stream rather than by file path.
			/// </summary>
			public bool useStream;

			public UploadPartRequest(bool useStream)
			{
				this.useStream = useStream;
				base.StreamTransferProgress += MyUploadPartRequest_UploadPartProgressEvent;
			}

			void MyUploadPartRequest_UploadPartProgressEvent(object sender, StreamTransferProgressArgs e)
			{
				OnPartProgressChanged(e);
			}

			protected void OnPartProgressChanged(StreamTransferProgressArgs e)
			{
				if (MyUploadPartProgressEvent != null)
				{
					// If the SDK reports 1,000,000 and then 2,500,000 bytes, the increments are
					// 1,000,000 and 1,500,000.
					MyUploadPartProgressEvent(this, new MyUploadPartProgressArgs(e.TransferredBytes - lastProgressTransferred, e.TransferredBytes, e.TotalBytes));
					lastProgressTransferred = e.TransferredBytes;
				}
			}

			public class MyUploadPartProgressArgs : StreamTransferProgressArgs
			{
				public long incrementTransferred { get; set; }

				public MyUploadPartProgressArgs(long incrementTransferred, long transferred, long total)
					:base(incrementTransferred, transferred, total)
				{
					this.incrementTransferred = incrementTransferred;
				}
			}
		}

		/// <summary>
		/// One runs on each worker thread. It takes parts from the shared queue until the queue is
		/// empty and uploads each with the current shared client, retrying once. On failure it
		/// stores the exception, pulses the waiting thread and stops, while the other workers carry
		/// on.
		/// </summary>
		private class UploadPartInvoker
		{
			private IAmazonS3 _s3Client;
			private UploadUtility _uploader;
			private Exception _lastException = null;
			public bool exception { get; set; }

			private void setException (Exception ex)
			{
				_lastException = ex;
				exception = true;
			}

			internal UploadPartInvoker(UploadUtility uploader)
			{
				_uploader = uploader;
				_s3Client = _uploader._currentClient;
			}

			internal Exception LastException
			{
				get { return _lastException; }
			}

			private MyUploadPartRequest getNextPartRequest()
			{
				// Returns null once the queue is empty, which ends the worker's loop.
				lock (_uploader.QUEUE_ACECSS_LOCK)
				{					
					if (_uploader._partsToUpload.Count == 0)
						return null;
					return _uploader._partsToUpload.Dequeue();
				}
			}

			internal void Execute()
			{
				MyUploadPartRequest request = null;
				while ((request = getNextPartRequest()) != null)
				{					
					if (request.useStream)
					{
						try
						{
							// Each part opens its own stream on the file, wrapped to the part's
							// position and size. FilePath is cleared so the request carries only
							// the stream.
							request.InputStream = (new MultiPartStreamWrapper(_uploader._fileAccessor.getFileStream(request.FilePath), request.FilePosition, request.PartSize));
							request.FilePath = "";
						}
						catch (Exception exc)
						{
							// If the stream cannot be opened, the worker records the error, wakes
							// the waiter and stops.
							LoggerM.logException(exc, LoggerM.LogFile.UPLOADER);

							setException(exc);
							lock (_uploader.WAIT_FOR_COMPLETION_LOCK)
							{
								System.Threading.Monitor.Pulse(_uploader.WAIT_FOR_COMPLETION_LOCK);
							}
							return;
						}
					}

					try //try to upload with client
					{
						try
						{
							lock (_uploader.GET_CREDS_LOCK) //even if we an outdated client we make uploads
							{
								// The current client is read again before each part, so a client
								// swapped in by another worker is used.
								_s3Client = _uploader._currentClient;
							}

							_uploader.addResponse(_s3Client.UploadPart(request));
						}
						catch (ThreadAbortException)
						{
							try
							{
								if (request.InputStream != null)
								{						
									request.InputStream.Dispose();
								}
							}
							catch (Exception) { }

							throw;
						}
						catch (AbortUploadException)
						{
							try
							{
								if (request.InputStream != null)
								{									
									request.InputStream.Dispose();
								}
							}
							catch (Exception) { }

							throw;
						}
						catch (Exception) //retry with different client
						{
							try
							{
								UploadCredentialsResponse creds = new UploadCredentialsResponse();
								bool badAmazonClient = false;								

								lock (_uploader.GET_CREDS_LOCK)
								{
									if ((Environment.TickCount - _uploader._lastNewClientTickTime) > 10000)
									{
										creds = Client.getUploadCredentials(_uploader._accessToken, _uploader._tokenSecret, _uploader._userId, true);
										badAmazonClient = true;
									}
								}

								if (badAmazonClient)
								{
									// An empty credentials response rethrows the upload error,
									// which the catch below records as the worker's error.
									if (!creds.hasData()) //no more creds to use
										throw;

									lock (_uploader._currentClient) //await all msgs which are locked here from the other threads to shutdown before creating new client
									{
										lock (_uploader.amazonClients)
										{
											_uploader._currentClient = newClient(creds);
											_uploader.amazonClients.Add(_uploader._currentClient);
											_s3Client = _uploader._currentClient;
											// The timestamp is set after the swap, so the
											// 10-second window counts from the new client.
											_uploader._lastNewClientTickTime = Environment.TickCount;
										}
									}
								}
								// Each part gets exactly one retry; a second failure is recorded
								// as the worker's error. The part's stream, partly read by the
								// failed attempt, is rewound first.
								if (request.useStream)
								{
									request.InputStream.Position = 0;
								}
								_uploader.addResponse(_s3Client.UploadPart(request));
							}
							catch (ThreadAbortException)
							{
								try
								{
									if (request.InputStream != null)
									{								
										request.InputStream.Dispose();
									}
								}
								catch (Exception) { }

								throw;
							}
							catch (Exception exc)
							{
								setException(exc);
								lock (_uploader.WAIT_FOR_COMPLETION_LOCK)
								{
									System.Threading.Monitor.Pulse(_uploader.WAIT_FOR_COMPLETION_LOCK);
								}
								return;
							}
						}
					}
					catch (Exception exc)
					{
						setException(exc);
						lock (_uploader.WAIT_FOR_COMPLETION_LOCK)
						{
							System.Threading.Monitor.Pulse(_uploader.WAIT_FOR_COMPLETION_LOCK);
						}
						return;
					}

					try
					{
						// After a successful upload the part's stream is disposed; errors from
						// disposing are ignored.
						if (request.InputStream != null)
						{						
							request.InputStream.Dispose();
						}
					}
					catch (Exception) { }
				}
			}
		}
	}

	/// <summary>
	/// Returned to BeginUpload's caller, who waits on the handle and then reads AsyncState; that
	/// read rethrows any exception the upload stored. CompletedSynchronously only mirrors
	/// IsCompleted.
	/// </summary>
	[ComVisible(false)]
	public class MultiPartAsyncResult : IAsyncResult
	{
		private ManualResetEvent _waitHandle;
		private object _state;

		public bool IsCompleted { get; set; }
		public WaitHandle AsyncWaitHandle { get { return this._waitHandle; } }
		public object AsyncState 
		{ 
			get 
			{
				// A failed upload surfaces here: any read of the state throws the stored exception
				// instead.
				if (Exception != null)
				{
					throw this.Exception;
				}
				return _state; 
			}

			internal set
			{
				_state = value;
			}
		}

		public MultiPartAsyncResult()
		{
			this._waitHandle = new ManualResetEvent(false);
		}

		public bool CompletedSynchronously { get { return this.IsCompleted; } }
		
		internal Exception Exception { get; set; }

		internal AsyncCallback Callback { get; set; }

		/// <summary>
		/// The handle is a ManualResetEvent, so once set it stays signalled for every later waiter.
		/// The caller's callback, if any, runs after it is set.
		/// </summary>
		public void SignalWaitHandle()
		{
			// IsCompleted is set before the handle, so a woken waiter already sees it true.
			this.IsCompleted = true;
			this._waitHandle.Set();
			if (this.Callback != null)
			{
				this.Callback(this);
			}
		}
	}

	/// <summary>
	/// Passed to UploadProgressChanged handlers along with the state object given to BeginUpload.
	/// </summary>
	[ComVisible(false)]
	public class UploadProgressEventArgs : EventArgs
	{
		public long incrementTransferred;
		public long transferred;
		public long total;
		public object userState;

		/// <summary>
		/// A fraction from 0 to 1 rather than a percentage: 2,621,440 of 10,485,760 bytes gives
		/// 0.25. It returns 0 when total is 0 or less.
		/// </summary>
		public float percentComplete
		{
			get
			{
				if (this.total <= 0) return 0;
				return this.transferred / (float)this.total;
			}
		}

		public UploadProgressEventArgs(long incrementTransferred, long transferred, long total, object userState)
		{
			this.incrementTransferred = incrementTransferred;
			this.transferred = transferred;
			this.total = total;
			this.userState = userState;
		}		
	}

	/// <summary>
	/// A progress handler throws this to stop a multipart upload. OnUploadProgressChanged turns it
	/// into the abort flag, and the waiting thread then throws a new one that Execute handles by
	/// shutting down.
	/// </summary>
	[ComVisible(false)]
	public class AbortUploadException : Exception
	{
		public AbortUploadException()
		{
		}
	}
}
