/*
 * Keeps a registry of open image-data and camera-extended-data objects, each under a generated id,
 * and lets callers add images, probes and extended data, read images back, convert related
 * structures to and from bytes, and close them. The create, open and convert-from-bytes calls
 * build the underlying object, give it an id made of a type prefix, a hyphen and 32 upper-case hex
 * digits, and register it; GetImage picks the dictionary by that prefix. In JSON-RPC mode each id
 * also gets an outgoing pipe client, an incoming pipe server and a byte queue. Bulk bytes arrive
 * on the server and OnDataReceived queues them, then the RPC call that carries the matching
 * metadata polls the queue for them, while GetImage sends image bytes out on the client. Close and
 * Dispose tear down the pipes, queue and data for one id or for all ids.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using FISLib;
using FISLib.Vid;
using FISLib.Vid.TransVid;
using Alsaren.vCloud.Common.Vid2;
using Alsaren.IUS.Common.Log;

namespace FISIMPL
{
	/// <summary>
	/// Implements IVidService. All state lives in the five concurrent dictionaries declared at the
	/// end of the class, which the pipe server's DataReceived handler and the service methods
	/// share.
	/// </summary>
	internal class VidServiceForWindows : IVidService
	{
		public VidServiceForWindows()
		{
			try
			{
				_alsarenImageDataList = new ConcurrentDictionary<string, AlsarenImageData>();
				_alsarenCameraExtendedDataList = new ConcurrentDictionary<string, AlsarenCameraExtendedData>();
				// The pipe dictionaries are created only in JSON-RPC mode and stay null otherwise.
				// The create, open, close and dispose methods check the same flag before using
				// them.
				if (FISIMPL.IsRunningJsonRpcMode)
				{
					_pipeClientList = new ConcurrentDictionary<string, PipeClient>();
					_pipeServerList = new ConcurrentDictionary<string, PipeServer>();
					_pipeServerReceiveCache = new ConcurrentDictionary<string, ConcurrentQueue<byte[]>>();
				}
			}
			catch (Exception ex)
			{
				// A failure is logged and not rethrown, so the object is still constructed with
				// whatever dictionaries were assigned before the error.
				Logger.WriteLineError(string.Format("VidServiceForWindows Constructor Error:{0}", ex));
			}
		}

		/// <summary>
		/// Handler for LogMsgThrow on each pipe client and server this class creates. It forwards
		/// the message to the logger at the matching level, logs unknown categories as info and
		/// ignores null arguments.
		/// </summary>
		private void OnLogMsgThrow(object sender, FISLogEventArgs e)
		{
			if (e == null)
			{
				return;
			}
			switch (e.LogType)
			{
			case FISDeviceLogCategory.Error:
				Logger.WriteLineError(e.Msg);
				return;
			case FISDeviceLogCategory.Warning:
				Logger.WriteLineWarn(e.Msg);
				return;
			case FISDeviceLogCategory.Verbose:
				Logger.WriteLineVerbose(e.Msg);
				return;
			default:
				Logger.WriteLineInfo(e.Msg);
				return;
			}
		}

		/// <summary>
		/// Creates a new file for writing at filePath and registers it. Returns the converted
		/// description carrying its id, or null on any logged failure.
		/// </summary>
		public FISAlsarenImageData CreateFISAlsarenImageData(string filePath)
		{
			try
			{
				AlsarenImageData alsarenImageData = new AlsarenImageData(filePath, OperationMode.Write, null);
				if (alsarenImageData == null)
				{
					Logger.WriteLineError("Create Alsaren Image Data Failed.");
					return null;
				}
				// The id is the prefix, a hyphen, then the GUID in N format (32 hex digits, no
				// hyphens) upper-cased. GetImage reads the prefix to choose a dictionary, and the
				// loop draws a fresh GUID if the id is already registered.
				string id = _stringAlsarenImageData + "-" + Guid.NewGuid().ToString("N").ToUpper();
				while (this._alsarenImageDataList.ContainsKey(id))
				{
					id = _stringAlsarenImageData + "-" + Guid.NewGuid().ToString("N").ToUpper();
				}
				// The service reference is passed only in-process; in JSON-RPC mode the converted
				// object receives null instead.
				FISAlsarenImageData fisvinnoImageData = FISConverter.ConvertAlsarenImageDataToFISAlsarenImageData(alsarenImageData, FISOperationMode.Write, id, FISIMPL.IsRunningJsonRpcMode ? null : FISIMPL.GetService<IVidService>());
				// Registration uses the id the converter put on the returned object. A failed add
				// returns null before any pipe is created.
				if (!this._alsarenImageDataList.TryAdd(fisvinnoImageData.Id, alsarenImageData))
				{
					Logger.WriteLineError("Add Alsaren Image Data To List Failed.");
					return null;
				}
				// In JSON-RPC mode the id gets its pipe pair and receive queue now, so the first
				// AddImageToVID or SetExtendedData call for it finds a queue to poll.
				if (FISIMPL.IsRunningJsonRpcMode)
				{
					if (!this._pipeClientList.ContainsKey(fisvinnoImageData.Id))
					{
						this.CreateNewPipeClient(fisvinnoImageData.Id);
					}
					if (!this._pipeServerList.ContainsKey(fisvinnoImageData.Id))
					{
						this.CreateNewPipeServer(fisvinnoImageData.Id);
					}
					// A failed queue add throws, and the catch below logs it and turns it into a
					// null result.
					if (!this._pipeServerReceiveCache.ContainsKey(fisvinnoImageData.Id) && !this._pipeServerReceiveCache.TryAdd(id, new ConcurrentQueue<byte[]>()))
					{
						throw new Exception("Try Add PipeServerReceiveCache " + id + " Error");
					}
				}
				return fisvinnoImageData;
			}
			catch (Exception ex)
			{
				Logger.WriteLineError(string.Format("VidServiceForWindows CreateFISAlsarenImageData Error:{0}", ex));
			}
			return null;
		}

		/// <summary>
		/// Opens an existing file for reading. A missing path is logged and returns null before
		/// anything is registered; otherwise the id, registration and pipe setup follow the same
		/// steps as the create method, in Read mode.
		/// </summary>
		public FISAlsarenImageData OpenFISAlsarenImageData(string filePath)
		{
			try
			{
				if (!File.Exists(filePath))
				{
					Logger.WriteLineError("Alsaren Image Data is Not Exist.");
					return null;
				}
				AlsarenImageData alsarenImageData = new AlsarenImageData(filePath, OperationMode.Read);
				if (alsarenImageData == null)
				{
					Logger.WriteLineError("Open Alsaren Image Data Failed.");
					return null;
				}
				string id = _stringAlsarenImageData + "-" + Guid.NewGuid().ToString("N").ToUpper();
				while (this._alsarenImageDataList.ContainsKey(id))
				{
					id = _stringAlsarenImageData + "-" + Guid.NewGuid().ToString("N").ToUpper();
				}
				FISAlsarenImageData fisvinnoImageData = FISConverter.ConvertAlsarenImageDataToFISAlsarenImageData(alsarenImageData, FISOperationMode.Read, id, FISIMPL.IsRunningJsonRpcMode ? null : FISIMPL.GetService<IVidService>());
				if (!this._alsarenImageDataList.TryAdd(fisvinnoImageData.Id, alsarenImageData))
				{
					Logger.WriteLineError("Add Alsaren Image Data To List Failed.");
					return null;
				}
				if (FISIMPL.IsRunningJsonRpcMode)
				{
					if (!this._pipeClientList.ContainsKey(fisvinnoImageData.Id))
					{
						this.CreateNewPipeClient(fisvinnoImageData.Id);
					}
					if (!this._pipeServerList.ContainsKey(fisvinnoImageData.Id))
					{
						this.CreateNewPipeServer(fisvinnoImageData.Id);
					}
					if (!this._pipeServerReceiveCache.ContainsKey(fisvinnoImageData.Id) && !this._pipeServerReceiveCache.TryAdd(id, new ConcurrentQueue<byte[]>()))
					{
						throw new Exception("Try Add PipeServerReceiveCache " + id + " Error");
					}
				}
				return fisvinnoImageData;
			}
			catch (Exception ex)
			{
				Logger.WriteLineError(string.Format("VidServiceForWindows OpenFISAlsarenImageData Error:{0}", ex));
			}
			return null;
		}

		/// <summary>
		/// Creates camera extended data at filePath in Write mode and registers it under an id with
		/// the AlsarenCameraExtendedData prefix. In JSON-RPC mode the same pipe setup follows.
		/// </summary>
		public FISAlsarenCameraExtendedData CreateFISAlsarenCameraExtendedData(string filePath)
		{
			try
			{
				AlsarenCameraExtendedData alsarenCameraExtendedData = new AlsarenCameraExtendedData(filePath, null);
				if (alsarenCameraExtendedData == null)
				{
					Logger.WriteLineError("Create Alsaren Camera Extended Data Failed.");
					return null;
				}
				string id = _stringAlsarenCameraExtendedData + "-" + Guid.NewGuid().ToString("N").ToUpper();
				while (this._alsarenCameraExtendedDataList.ContainsKey(id))
				{
					id = _stringAlsarenCameraExtendedData + "-" + Guid.NewGuid().ToString("N").ToUpper();
				}
				FISAlsarenCameraExtendedData fisvinnoCameraExtendedData = FISConverter.ConvertAlsarenCameraExtendedDataToFISAlsarenCameraExtendedData(alsarenCameraExtendedData, FISOperationMode.Write, id, FISIMPL.IsRunningJsonRpcMode ? null : FISIMPL.GetService<IVidService>());
				if (!this._alsarenCameraExtendedDataList.TryAdd(fisvinnoCameraExtendedData.Id, alsarenCameraExtendedData))
				{
					Logger.WriteLineError("Add Alsaren Camera Extended Data To List Failed.");
					return null;
				}
				if (FISIMPL.IsRunningJsonRpcMode)
				{
					if (!this._pipeClientList.ContainsKey(fisvinnoCameraExtendedData.Id))
					{
						this.CreateNewPipeClient(fisvinnoCameraExtendedData.Id);
					}
					if (!this._pipeServerList.ContainsKey(fisvinnoCameraExtendedData.Id))
					{
						this.CreateNewPipeServer(fisvinnoCameraExtendedData.Id);
					}
					if (!this._pipeServerReceiveCache.ContainsKey(fisvinnoCameraExtendedData.Id) && !this._pipeServerReceiveCache.TryAdd(id, new ConcurrentQueue<byte[]>()))
					{
						throw new Exception("Try Add PipeServerReceiveCache " + id + " Error");
					}
				}
				return fisvinnoCameraExtendedData;
			}
			catch (Exception ex)
			{
				Logger.WriteLineError(string.Format("VidServiceForWindows CreateFISAlsarenCameraExtendedData Error:{0}", ex));
			}
			return null;
		}

		/// <summary>
		/// Parses bytes into camera extended data tied to filePath and registers it in Read mode.
		/// Its images can then be read with GetImage, and it is released with
		/// CloseFISAlsarenCameraExtendedData.
		/// </summary>
		public FISAlsarenCameraExtendedData ConvertBytesToFISAlsarenCameraExtendedData(string filePath, byte[] bytes)
		{
			try
			{
				AlsarenCameraExtendedData alsarenCameraExtendedData = AlsarenCameraExtendedData.FromBytes(bytes, filePath);
				if (alsarenCameraExtendedData == null)
				{
					Logger.WriteLineError("Create Alsaren Camera Extended Data Failed.");
					return null;
				}
				string id = _stringAlsarenCameraExtendedData + "-" + Guid.NewGuid().ToString("N").ToUpper();
				while (this._alsarenCameraExtendedDataList.ContainsKey(id))
				{
					id = _stringAlsarenCameraExtendedData + "-" + Guid.NewGuid().ToString("N").ToUpper();
				}
				FISAlsarenCameraExtendedData fisvinnoCameraExtendedData = FISConverter.ConvertAlsarenCameraExtendedDataToFISAlsarenCameraExtendedData(alsarenCameraExtendedData, FISOperationMode.Read, id, FISIMPL.IsRunningJsonRpcMode ? null : FISIMPL.GetService<IVidService>());
				if (!this._alsarenCameraExtendedDataList.TryAdd(fisvinnoCameraExtendedData.Id, alsarenCameraExtendedData))
				{
					Logger.WriteLineError("Add Alsaren Camera Extended Data To List Failed.");
					return null;
				}
				if (FISIMPL.IsRunningJsonRpcMode)
				{
					if (!this._pipeClientList.ContainsKey(fisvinnoCameraExtendedData.Id))
					{
						this.CreateNewPipeClient(fisvinnoCameraExtendedData.Id);
					}
					if (!this._pipeServerList.ContainsKey(fisvinnoCameraExtendedData.Id))
					{
						this.CreateNewPipeServer(fisvinnoCameraExtendedData.Id);
					}
					if (!this._pipeServerReceiveCache.ContainsKey(fisvinnoCameraExtendedData.Id) && !this._pipeServerReceiveCache.TryAdd(id, new ConcurrentQueue<byte[]>()))
					{
						throw new Exception("Try Add PipeServerReceiveCache " + id + " Error");
					}
				}
				return fisvinnoCameraExtendedData;
			}
			catch (Exception ex)
			{
				Logger.WriteLineError(string.Format("VidServiceForWindows ConvertBytesToFISAlsarenCameraExtendedData Error:{0}", ex));
			}
			return null;
		}

		/// <summary>
		/// Pipe-path variant: the extended data bytes come over the id's pipe server, and this call
		/// takes the oldest queued block and adds it to the open image data.
		/// </summary>
		public bool SetExtendedData(string fisAlsarenImageDataId, int extendedDataLength)
		{
			byte[] extendedDataBytes = null;
			try
			{
				int waitCount = 0;
				// An id with no queue returns false at once, before any waiting.
				if (!this._pipeServerReceiveCache.ContainsKey(fisAlsarenImageDataId))
				{
					Logger.WriteLineError("SetExtendedData PipeServerReceiveCache Doesn't contain Id:" + fisAlsarenImageDataId + ",");
					return false;
				}
				// Polls for about one second at most. TryDequeue runs before the count check, so
				// there are up to 101 attempts with 100 sleeps of 10 ms between them.
				while (!this._pipeServerReceiveCache[fisAlsarenImageDataId].TryDequeue(out extendedDataBytes) && waitCount < 100)
				{
					Thread.Sleep(10);
					waitCount++;
				}
				// Still null means nothing arrived in time. Blocks are matched to calls only by
				// arrival order, so a late block stays queued and the next call for this id takes
				// it.
				if (extendedDataBytes == null)
				{
					Logger.WriteLineError("PipeServerReceiveCache SetExtendedData Failed,Id:" + fisAlsarenImageDataId + ",");
					return false;
				}
				AlsarenImageData alsarenImageData;
				if (!this._alsarenImageDataList.TryGetValue(fisAlsarenImageDataId, out alsarenImageData))
				{
					Logger.WriteLineError("The Vid File isn't open.");
					return false;
				}
				alsarenImageData.AddExtendedData(extendedDataBytes);
				// Stores the instance back under its id after the change.
				this._alsarenImageDataList[fisAlsarenImageDataId] = alsarenImageData;
				return true;
			}
			catch (Exception ex)
			{
				Logger.WriteLineError(string.Format("VidServiceForWindows Set Extended Data Error,ex{0}", ex));
			}
			return false;
		}

		/// <summary>
		/// In-process variant of SetExtendedData: the bytes come in directly and the pipe queue is
		/// not involved.
		/// </summary>
		public bool SetExtendedData_2(string fisAlsarenImageDataId, byte[] extendedData)
		{
			try
			{
				AlsarenImageData alsarenImageData;
				if (!this._alsarenImageDataList.TryGetValue(fisAlsarenImageDataId, out alsarenImageData))
				{
					Logger.WriteLineError("The Vid File isn't open.");
					return false;
				}
				alsarenImageData.AddExtendedData(extendedData);
				this._alsarenImageDataList[fisAlsarenImageDataId] = alsarenImageData;
				return true;
			}
			catch (Exception ex)
			{
				Logger.WriteLineError(string.Format("VidServiceForWindows Set Extended Data Error,ex{0}", ex));
			}
			return false;
		}

		/// <summary>
		/// Builds the library's extended-data object from the transport form and serializes it. A
		/// null conversion result gives null.
		/// </summary>
		public byte[] ConvertTransVidExtendedDataToBytes(TransVidExtendedData transVidExtendedData)
		{
			try
			{
				VidExtendedData vidExtendedData = FISConverter.ConvertTransVidExtendedDataToVidExtendedData(transVidExtendedData);
				if (vidExtendedData == null)
				{
					return null;
				}
				return vidExtendedData.ToBytes();
			}
			catch (Exception ex)
			{
				Logger.WriteLineError(string.Format("VidServiceForWindows ConvertTransVidExtendedDataToBytes Error,ex{0}", ex));
			}
			return null;
		}

		/// <summary>
		/// Same as the method above, but starting from the FIS form.
		/// </summary>
		public byte[] ConvertFISVidExtendedDataToBytes(FISVidExtendedData fisVidExtendedData)
		{
			try
			{
				VidExtendedData vidExtendedData = FISConverter.ConvertFISVidExtendedDataToVidExtendedData(fisVidExtendedData);
				if (vidExtendedData == null)
				{
					return null;
				}
				return vidExtendedData.ToBytes();
			}
			catch (Exception ex)
			{
				Logger.WriteLineError(string.Format("VidServiceForWindows ConvertTransVidExtendedDataToBytes Error,ex{0}", ex));
			}
			return null;
		}

		/// <summary>
		/// Serializes the registered camera extended data for the id. An unknown id is logged and
		/// gives null.
		/// </summary>
		public byte[] ConvertFISAlsarenCameraExtendedDataToBytes(string fisAlsarenCameraExtendedDataId)
		{
			try
			{
				AlsarenCameraExtendedData alsarenCameraExtendedData;
				if (!this._alsarenCameraExtendedDataList.TryGetValue(fisAlsarenCameraExtendedDataId, out alsarenCameraExtendedData))
				{
					Logger.WriteLineError("The VCE File isn't open.");
					return null;
				}
				return alsarenCameraExtendedData.ToBytes();
			}
			catch (Exception ex)
			{
				Logger.WriteLineError(string.Format("VidServiceForWindows ConvertFISAlsarenCameraExtendedDataToBytes Error,ex{0}", ex));
			}
			return null;
		}

		/// <summary>
		/// Converts the probe description and adds it to the open image data. Returns false if the
		/// id is not registered or anything throws.
		/// </summary>
		public bool SetProbe(string fisAlsarenImageDataId, FISAlsarenProbe fisAlsarenProbe)
		{
			try
			{
				AlsarenImageData alsarenImageData;
				if (!this._alsarenImageDataList.TryGetValue(fisAlsarenImageDataId, out alsarenImageData))
				{
					Logger.WriteLineError("The VID File isn't open.");
					return false;
				}
				AlsarenProbe alsarenProbe = FISConverter.ConvertFISAlsarenProbeToAlsarenProbe(fisAlsarenProbe);
				alsarenImageData.AddProbe(alsarenProbe);
				this._alsarenImageDataList[fisAlsarenImageDataId] = alsarenImageData;
				return true;
			}
			catch (Exception ex)
			{
				Logger.WriteLineError(string.Format("VidServiceForWindows Set Probe Error,ex:{0}", ex));
			}
			return false;
		}

		/// <summary>
		/// Pipe-path image add. The metadata arrives as the argument and the pixel bytes as the
		/// next block queued for the id; the two are combined into one image and appended. Returns
		/// the image count read after the add, or -1 on any failure.
		/// </summary>
		public int AddImageToVID(string id, TransAlsarenImage transAlsarenImage)
		{
			try
			{
				byte[] imageBytes = null;
				int waitCount = 0;
				if (!this._pipeServerReceiveCache.ContainsKey(id))
				{
					Logger.WriteLineError("AddImageToVID PipeServerReceiveCache Doesn't contain Id:" + id + ",");
					return -1;
				}
				// Waits about half a second at most: 50 sleeps of 10 ms, with 51 dequeue attempts.
				while (!this._pipeServerReceiveCache[id].TryDequeue(out imageBytes) && waitCount < 50)
				{
					Thread.Sleep(10);
					waitCount++;
				}
				if (imageBytes == null)
				{
					Logger.WriteLineError(string.Format("AddImageToVID PipeServerReceiveCache Get Image Failed,Id:{0},Index:{1},Length:{2}", id, transAlsarenImage.Index, transAlsarenImage?.Length));
					return -1;
				}
				// The block is converted before the file lookup, so if the id is no longer
				// registered the dequeued bytes are consumed and -1 is returned.
				AlsarenImage alsarenImage = FISConverter.ConvertTransAlsarenImageToAlsarenImage(transAlsarenImage, imageBytes);
				AlsarenImageData alsarenImageData;
				if (!this._alsarenImageDataList.TryGetValue(id, out alsarenImageData))
				{
					Logger.WriteLineError("The VID File isn't open.");
					return -1;
				}
				alsarenImageData.AddImage(alsarenImage);
				this._alsarenImageDataList[id] = alsarenImageData;
				return alsarenImageData.ImageCount;
			}
			catch (Exception ex)
			{
				Logger.WriteLineError(string.Format("VidServiceForWindows Add Image To VID error:{0}", ex));
			}
			return -1;
		}

		/// <summary>
		/// In-process variant of AddImageToVID: the whole image, bytes included, comes in the
		/// argument.
		/// </summary>
		public int AddImageToVID_2(string id, FISAlsarenImage fisAlsarenImage)
		{
			try
			{
				AlsarenImage alsarenImage = FISConverter.ConvertFISAlsarenImageToAlsarenImage(fisAlsarenImage);
				AlsarenImageData alsarenImageData;
				if (!this._alsarenImageDataList.TryGetValue(id, out alsarenImageData))
				{
					Logger.WriteLineError("The VID File isn't open.");
					return -1;
				}
				alsarenImageData.AddImage(alsarenImage);
				this._alsarenImageDataList[id] = alsarenImageData;
				return alsarenImageData.ImageCount;
			}
			catch (Exception ex)
			{
				Logger.WriteLineError(string.Format("VidServiceForWindows Add Image To VID error:{0}", ex));
			}
			return -1;
		}

		/// <summary>
		/// Creates the incoming pipe, named PipeFromUltraToEXEForVid_ followed by the id. It is
		/// added to the dictionary before handlers are attached and receiving starts, so a
		/// duplicate id throws before a second server starts.
		/// </summary>
		private void CreateNewPipeServer(string id)
		{
			PipeServer pipeServer = new PipeServer("PipeFromUltraToEXEForVid_" + id);
			if (!this._pipeServerList.TryAdd(id, pipeServer))
			{
				throw new Exception("Try Add Pipe Server " + pipeServer.PipeName + " Error");
			}
			// DataReceived is attached before StartAndReceive, so the handler is already in place
			// when receiving begins.
			pipeServer.DataReceived += this.OnDataReceived;
			pipeServer.LogMsgThrow += this.OnLogMsgThrow;
			pipeServer.StartAndReceive(null);
		}

		/// <summary>
		/// Queues each received block under the id taken from the sending pipe's name, for the
		/// polling methods to dequeue.
		/// </summary>
		private void OnDataReceived(object sender, byte[] e)
		{
			try
			{
				// Splits on underscore and takes the second part:
				// PipeFromUltraToEXEForVid_AlsarenImageData-3F2A... yields
				// AlsarenImageData-3F2A.... This holds because neither the prefixes nor an
				// N-format GUID contain an underscore.
				string id = ((PipeServer)sender).PipeName.Split('_')[1];
				if (!this._pipeServerReceiveCache.ContainsKey(id))
				{
					// A block for an id whose queue is gone is logged and dropped.
					Logger.WriteLineError("OnDataReceived PipeServerReceiveCache Doesn't contain Id:" + id + ",");
				}
				else
				{
					this._pipeServerReceiveCache[id].Enqueue(e);
				}
			}
			catch (Exception ex)
			{
				Logger.WriteLineError(string.Format("VidServiceForWindows OnDataReceived Error:{0}", ex));
			}
		}

		/// <summary>
		/// Same pipe-path flow as AddImageToVID, but appends to the camera extended data registered
		/// under the id. Returns -1 on failure.
		/// </summary>
		public int AddImageToVCE(string id, TransAlsarenImage transAlsarenImage)
		{
			try
			{
				byte[] imageBytes = null;
				int waitCount = 0;
				if (!this._pipeServerReceiveCache.ContainsKey(id))
				{
					Logger.WriteLineError("AddImageToVCE PipeServerReceiveCache Doesn't contain Id:" + id + ",");
					return -1;
				}
				while (!this._pipeServerReceiveCache[id].TryDequeue(out imageBytes) && waitCount < 50)
				{
					Thread.Sleep(10);
					waitCount++;
				}
				if (imageBytes == null)
				{
					Logger.WriteLineError(string.Format("AddImageToVCE PipeServerReceiveCache Get Image Failed,Id:{0},Index:{1},Length:{2}", id, transAlsarenImage.Index, transAlsarenImage?.Length));
					return -1;
				}
				AlsarenImage alsarenImage = FISConverter.ConvertTransAlsarenImageToAlsarenImage(transAlsarenImage, imageBytes);
				AlsarenCameraExtendedData alsarenCameraExtendedData;
				if (!this._alsarenCameraExtendedDataList.TryGetValue(id, out alsarenCameraExtendedData))
				{
					Logger.WriteLineError("The VCE File isn't open.");
					return -1;
				}
				alsarenCameraExtendedData.AddImage(alsarenImage);
				this._alsarenCameraExtendedDataList[id] = alsarenCameraExtendedData;
				return alsarenCameraExtendedData.ImageCount;
			}
			catch (Exception ex)
			{
				Logger.WriteLineError(string.Format("VidServiceForWindows Add Image To VCE error:{0}", ex));
			}
			return -1;
		}

		/// <summary>
		/// In-process variant of AddImageToVCE: the whole image comes in the argument and no queue
		/// is polled.
		/// </summary>
		public int AddImageToVCE_2(string id, FISAlsarenImage fisAlsarenImage)
		{
			try
			{
				AlsarenImage alsarenImage = FISConverter.ConvertFISAlsarenImageToAlsarenImage(fisAlsarenImage);
				AlsarenCameraExtendedData alsarenCameraExtendedData;
				if (!this._alsarenCameraExtendedDataList.TryGetValue(id, out alsarenCameraExtendedData))
				{
					Logger.WriteLineError("The VCE File isn't open.");
					return -1;
				}
				alsarenCameraExtendedData.AddImage(alsarenImage);
				this._alsarenCameraExtendedDataList[id] = alsarenCameraExtendedData;
				return alsarenCameraExtendedData.ImageCount;
			}
			catch (Exception ex)
			{
				Logger.WriteLineError(string.Format("VidServiceForWindows Add Image To VCE error:{0}", ex));
			}
			return -1;
		}

		/// <summary>
		/// Pipe-path read. The image's metadata is the return value and its pixel bytes are sent
		/// separately on the id's pipe client, so the caller reads both halves. The id prefix
		/// decides which dictionary is searched.
		/// </summary>
		public TransAlsarenImage GetImage(string id, int index)
		{
			try
			{
				AlsarenImage alsarenImage = null;
				if (id.StartsWith(_stringAlsarenImageData))
				{
					AlsarenImageData alsarenImageData;
					if (!this._alsarenImageDataList.TryGetValue(id, out alsarenImageData))
					{
						Logger.WriteLineError("The VID File isn't open.");
						return null;
					}
					alsarenImage = alsarenImageData.GetImage(index);
				}
				else if (id.StartsWith(_stringAlsarenCameraExtendedData))
				{
					AlsarenCameraExtendedData alsarenCameraExtendedData;
					if (!this._alsarenCameraExtendedDataList.TryGetValue(id, out alsarenCameraExtendedData))
					{
						Logger.WriteLineError("The VCE File isn't open.");
						return null;
					}
					alsarenImage = alsarenCameraExtendedData.GetImage(index);
				}
				TransAlsarenImage transAlsarenImage = FISConverter.ConvertAlsarenImageToTransAlsarenImage(alsarenImage);
				// A null conversion returns before anything is sent on the pipe.
				if (transAlsarenImage == null)
				{
					return null;
				}
				// Bytes go out only after the metadata conversion succeeded. The id needs a pipe
				// client, which the create, open and convert methods add in JSON-RPC mode.
				this._pipeClientList[id].SendBytes(alsarenImage.ImageData);
				return transAlsarenImage;
			}
			catch (Exception ex)
			{
				Logger.WriteLineError(string.Format("VidServiceForWindows GetImage error:{0}", ex));
			}
			return null;
		}

		/// <summary>
		/// In-process read. When isRunningJsonRpcMode is false it returns the full image, bytes
		/// included; when it is true the method skips everything and returns null.
		/// </summary>
		public FISAlsarenImage GetImage_2(string id, int index, bool isRunningJsonRpcMode)
		{
			try
			{
				if (!isRunningJsonRpcMode)
				{
					AlsarenImage alsarenImage = null;
					if (id.StartsWith(_stringAlsarenImageData))
					{
						AlsarenImageData alsarenImageData;
						if (!this._alsarenImageDataList.TryGetValue(id, out alsarenImageData))
						{
							Logger.WriteLineError("The VID File isn't open.");
							return null;
						}
						alsarenImage = alsarenImageData.GetImage(index);
					}
					else if (id.StartsWith(_stringAlsarenCameraExtendedData))
					{
						AlsarenCameraExtendedData alsarenCameraExtendedData;
						if (!this._alsarenCameraExtendedDataList.TryGetValue(id, out alsarenCameraExtendedData))
						{
							Logger.WriteLineError("The VCE File isn't open.");
							return null;
						}
						alsarenImage = alsarenCameraExtendedData.GetImage(index);
					}
					return FISConverter.ConvertAlsarenImageToFISAlsarenImage(alsarenImage);
				}
			}
			catch (Exception ex)
			{
				Logger.WriteLineError(string.Format("VidServiceForWindows GetImage error:{0}", ex));
			}
			return null;
		}

		/// <summary>
		/// Creates the outgoing pipe, named PipeFromEXEToUltraForVid_ followed by the id, and
		/// passes whether the platform is Mac. It is registered before Start, so a duplicate id
		/// throws without starting a second client.
		/// </summary>
		private void CreateNewPipeClient(string id)
		{
			PipeClient pipeClient = new PipeClient("PipeFromEXEToUltraForVid_" + id, FISIMPL.Platform == FISPlatform.Mac);
			if (!this._pipeClientList.TryAdd(id, pipeClient))
			{
				throw new Exception("Try Add Pipe Client " + pipeClient.PipeName + " Error");
			}
			pipeClient.LogMsgThrow += this.OnLogMsgThrow;
			pipeClient.Start();
		}

		/// <summary>
		/// Releases an image-data id: in JSON-RPC mode the pipe server, pipe client and queue, then
		/// the data itself. Returns true only if the id was in the image-data dictionary.
		/// </summary>
		public bool CloseFISAlsarenImageData(string id)
		{
			try
			{
				if (FISIMPL.IsRunningJsonRpcMode)
				{
					PipeServer pipeServer;
					if (this._pipeServerList.TryRemove(id, out pipeServer))
					{
						// Unsubscribing before Dispose stops new blocks from being queued for an
						// id that is being closed.
						pipeServer.DataReceived -= this.OnDataReceived;
						pipeServer.Dispose();
						pipeServer.LogMsgThrow -= this.OnLogMsgThrow;
					}
					PipeClient pipeClient;
					if (this._pipeClientList.TryRemove(id, out pipeClient))
					{
						pipeClient.Dispose();
						pipeClient.LogMsgThrow -= this.OnLogMsgThrow;
					}
					ConcurrentQueue<byte[]> concurrentQueue;
					// Any blocks still queued are discarded along with the queue.
					this._pipeServerReceiveCache.TryRemove(id, out concurrentQueue);
				}
				AlsarenImageData alsarenImageData;
				if (this._alsarenImageDataList.TryRemove(id, out alsarenImageData))
				{
					alsarenImageData.Dispose();
					return true;
				}
				return false;
			}
			catch (Exception ex)
			{
				Logger.WriteLineError(string.Format("VidServiceForWindows CloseFISAlsarenImageData error:{0}", ex));
			}
			return false;
		}

		/// <summary>
		/// Same teardown as CloseFISAlsarenImageData, for a camera extended data id. Returns true
		/// only if such data was registered.
		/// </summary>
		public bool CloseFISAlsarenCameraExtendedData(string id)
		{
			try
			{
				if (FISIMPL.IsRunningJsonRpcMode)
				{
					PipeServer pipeServer;
					if (this._pipeServerList.TryRemove(id, out pipeServer))
					{
						pipeServer.DataReceived -= this.OnDataReceived;
						pipeServer.Dispose();
						pipeServer.LogMsgThrow -= this.OnLogMsgThrow;
					}
					PipeClient pipeClient;
					if (this._pipeClientList.TryRemove(id, out pipeClient))
					{
						pipeClient.Dispose();
						pipeClient.LogMsgThrow -= this.OnLogMsgThrow;
					}
					ConcurrentQueue<byte[]> concurrentQueue;
					this._pipeServerReceiveCache.TryRemove(id, out concurrentQueue);
				}
				AlsarenCameraExtendedData alsarenCameraExtendedData;
				if (this._alsarenCameraExtendedDataList.TryRemove(id, out alsarenCameraExtendedData))
				{
					alsarenCameraExtendedData.Dispose();
					return true;
				}
				return false;
			}
			catch (Exception ex)
			{
				Logger.WriteLineError(string.Format("VidServiceForWindows CloseFISAlsarenCameraExtendedData error:{0}", ex));
			}
			return false;
		}

		/// <summary>
		/// Null or empty input returns null without parsing.
		/// </summary>
		public TransAlsarenCarotid3DPhysicalData ConvertBytesToTransAlsarenCarotid3DPhysicalData(byte[] bytes)
		{
			try
			{
				if (bytes == null || !bytes.Any())
				{
					return null;
				}
				return FISConverter.ConvertAlsarenCarotid3DPhysicalDataToTransAlsarenCarotid3DPhysicalData(AlsarenCarotid3DPhysicalData.FromBytes(bytes));
			}
			catch (Exception ex)
			{
				Logger.WriteLineError(string.Format("VidServiceForWindows ConvertBytesToTransAlsarenCarotid3DPhysicalData error:{0}", ex));
			}
			return null;
		}

		/// <summary>
		/// Converts to the library type and serializes. Any failure, including a null conversion
		/// result, is caught and gives null.
		/// </summary>
		public byte[] ConvertTransAlsarenCarotid3DPhysicalDataToBytes(TransAlsarenCarotid3DPhysicalData transAlsarenCarotid3DPhysicalData)
		{
			try
			{
				return FISConverter.ConvertTransAlsarenCarotid3DPhysicalDataToAlsarenCarotid3DPhysicalData(transAlsarenCarotid3DPhysicalData).ToBytes();
			}
			catch (Exception ex)
			{
				Logger.WriteLineError(string.Format("VidServiceForWindows ConvertTransAlsarenCarotid3DPhysicalDataToBytes error:{0}", ex));
			}
			return null;
		}

		/// <summary>
		/// Parses the bytes and converts them to the FIS form. Errors are logged and give null.
		/// </summary>
		public FISVidExtendedData ConvertBytesToFISVidExtendedData(byte[] bytes)
		{
			try
			{
				return FISConverter.ConvertVidExtendedDataToFISVidExtendData(VidExtendedData.FromBytes(bytes));
			}
			catch (Exception ex)
			{
				Logger.WriteLineError(string.Format("VidServiceForWindows ConvertBytesToFISVidExtendedData error:{0}", ex));
			}
			return null;
		}

		/// <summary>
		/// Same parse as the method above, converted to the transport form instead.
		/// </summary>
		public TransVidExtendedData ConvertBytesToTransVidExtendedData(byte[] bytes)
		{
			try
			{
				return FISConverter.ConvertVidExtendedDataToTransVidExtendData(VidExtendedData.FromBytes(bytes));
			}
			catch (Exception ex)
			{
				Logger.WriteLineError(string.Format("VidServiceForWindows ConvertBytesToTransVidExtendedData error:{0}", ex));
			}
			return null;
		}

		/// <summary>
		/// Tears down every id: pipes and queues first in JSON-RPC mode, then each image data and
		/// camera extended data object, disposed as it is removed.
		/// </summary>
		public void Dispose()
		{
			try
			{
				if (FISIMPL.IsRunningJsonRpcMode)
				{
					// Iterates a snapshot of the keys and removes each entry with TryRemove, so an
					// entry removed elsewhere meanwhile is skipped rather than disposed twice. The
					// Clear afterwards drops anything added during the loop.
					foreach (string key in this._pipeClientList.Keys.ToArray())
					{
						PipeClient pipeClient;
						if (this._pipeClientList.TryRemove(key, out pipeClient))
						{
							pipeClient.Dispose();
							pipeClient.LogMsgThrow -= this.OnLogMsgThrow;
						}
					}
					this._pipeClientList.Clear();
					foreach (string key in this._pipeServerList.Keys.ToArray())
					{
						PipeServer pipeServer;
						if (this._pipeServerList.TryRemove(key, out pipeServer))
						{
							// DataReceived is detached before disposing, so no more blocks land in
							// queues that are about to be cleared.
							pipeServer.DataReceived -= this.OnDataReceived;
							pipeServer.Dispose();
							pipeServer.LogMsgThrow -= this.OnLogMsgThrow;
						}
					}
					this._pipeServerList.Clear();
					foreach (string key in this._pipeServerReceiveCache.Keys.ToArray())
					{
						ConcurrentQueue<byte[]> concurrentQueue;
						this._pipeServerReceiveCache.TryRemove(key, out concurrentQueue);
					}
					this._pipeServerReceiveCache.Clear();
				}
				// Data objects are disposed only after the pipes are gone.
				foreach (string key in this._alsarenImageDataList.Keys.ToArray())
				{
					AlsarenImageData alsarenImageData;
					if (this._alsarenImageDataList.TryRemove(key, out alsarenImageData))
					{
						alsarenImageData.Dispose();
					}
				}
				foreach (string key in this._alsarenCameraExtendedDataList.Keys.ToArray())
				{
					AlsarenCameraExtendedData alsarenCameraExtendedData;
					if (this._alsarenCameraExtendedDataList.TryRemove(key, out alsarenCameraExtendedData))
					{
						alsarenCameraExtendedData.Dispose();
					}
				}
				this._alsarenImageDataList.Clear();
				this._alsarenCameraExtendedDataList.Clear();
			}
			catch (Exception ex)
			{
				// Errors are logged; an exception part-way through leaves the remaining entries in
				// place.
				Logger.WriteLineError(string.Format("VidServiceForWindows Dispose error:{0}", ex));
			}
		}

		/// <summary>
		/// Id prefixes. GetImage relies on them to tell which dictionary an id belongs to, and they
		/// must stay free of underscores for the split in OnDataReceived.
		/// </summary>
		private const string _stringAlsarenImageData = "AlsarenImageData";

		private const string _stringAlsarenCameraExtendedData = "AlsarenCameraExtendedData";

		/// <summary>
		/// Open image data by generated id. Create and open add entries; close and Dispose remove
		/// them.
		/// </summary>
		private readonly ConcurrentDictionary<string, AlsarenImageData> _alsarenImageDataList;

		/// <summary>
		/// Open camera extended data by id, filled by the create and convert-from-bytes methods.
		/// </summary>
		private readonly ConcurrentDictionary<string, AlsarenCameraExtendedData> _alsarenCameraExtendedDataList;

		/// <summary>
		/// Outgoing pipe per id, used by GetImage to send image bytes. Null outside JSON-RPC mode.
		/// </summary>
		private readonly ConcurrentDictionary<string, PipeClient> _pipeClientList;

		/// <summary>
		/// Incoming pipe per id, feeding OnDataReceived. Null outside JSON-RPC mode.
		/// </summary>
		private readonly ConcurrentDictionary<string, PipeServer> _pipeServerList;

		/// <summary>
		/// First-in, first-out queue of received blocks per id. OnDataReceived fills it, and each
		/// SetExtendedData, AddImageToVID or AddImageToVCE call takes one block.
		/// </summary>
		private readonly ConcurrentDictionary<string, ConcurrentQueue<byte[]>> _pipeServerReceiveCache;
	}
}
