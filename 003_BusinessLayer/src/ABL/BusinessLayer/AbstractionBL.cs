using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;
using ValtaTo.BusinessLayer.Utils;
using ValtaTo.DataLayer;
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ValtaTo.BusinessLayer{
	/// <summary>
	/// Summary description for AbstractionBL.
	/// </summary>
	public class AbstractionBL
	{
		private static Thread cleanup = null;
		private static bool threadStop = false;
		private static int cleanupTime = 0;
		private static bool cleanupDone = false;
		private static string basePath = string.Empty;

		private static Helper.CloudServiceProviders cloudServiceProvider = Helper.CloudServiceProviders.AWS;

		/// <summary>
		/// Initialize the Application-level Base Path for object abstractions, and hook up the Cleanup routine.
		/// </summary>
		public static void Initialize()
		{
			try
			{
				// first initialize the DAL to ensure all it's settings are open.
				AbstractionDAL.Initialize();
				basePath = Helper.GetNodeConfigurationAppSetting(ValtaTo.Utilities.Helper.AppSetting.OBJECT_ABSTRACTIONS_PATH);
				cleanupTime = 1;  // weird time for cleanup to save performance
				if (cleanup == null)
				{
					cleanup = new Thread(cleanupThread);

					try
					{
						cleanup.Start();
					}
					catch (Exception e)
					{
						ErrorHandler.AppHandleError(e, "exception in Abstraction cleanup Thread: ");
						cleanup.Interrupt();    /// A thread thats not in a wait state can't be interrupted
						cleanup.Join();
					}
				}
			}
			catch (Exception e)
			{

				ErrorHandler.AppHandleError(e, "exception in AbstractionBL Initialize: ", "", "");
				throw e;
			}
		}

		/// <summary>
		/// Is a thread that stays active from the beggining (or initialize) of the application.
		/// </summary>
		private static void cleanupThread()
		{
			AppSettingBL.WaitForCriticalBootStrap();
			while (threadStop == false)
			{
				try
				{
					int hour = DateTime.Now.Hour;
					// run within three hours after the cleanup hour, and only once.
					if (hour >= cleanupTime && hour < (cleanupTime + 3) && cleanupDone == false)
					{
						#region cleanup work
						
						Dictionary<string, ArrayList> delfiles = AbstractionDAL.Cleanup();
						cleanupDone = ((delfiles != null) && (delfiles.Keys.Count > 0)) ? true : false;
						foreach(KeyValuePair<string, ArrayList> slot in delfiles)
						{
							string path = basePath + slot.Key;
							ArrayList delFilenames = slot.Value;
							foreach (string filename in delFilenames)
							{
								FileInfo file = new FileInfo(Path.Combine(path, filename));
								if (file.Exists)
								{
									file.Delete();
								}
							}
						}
						if (Helper.GetNodeConfigurationAppSetting("UploadToCloud").ToLower().Equals("true"))
						{
							DeleteFromCloud(delfiles);
						}

						cleanupDone = true;
						#endregion
					}

					// sanity
					if (hour < cleanupTime && cleanupDone == true
						|| hour > (cleanupTime + 3) && cleanupDone == true)
					{
						cleanupDone = false;
					}
					
					Thread.Sleep(1800000);
				}
				catch (ThreadInterruptedException tie)
				{
					threadStop = true;
					ErrorHandler.AppHandleError(tie, "Interruption: exception in Abstraction cleanup Thread: ");
					Thread.Sleep(300000);   /// to cater for race condition while app pool is recycling or app shutdown
				}
				catch(Exception e)
				{
					ErrorHandler.AppHandleError(e, "exception in Abstraction cleanup Thread: ");
					Thread.Sleep(1800000);
				}
			}
		}

		/// <summary>
		/// Creates a temporary FileStreamWriter for the given object.
		/// </summary>
		public static DataTransferObjects.DTO_ObjectStorageAbstraction CreateTemporaryStreamWriter(DataTransferObjects.DTO_ObjectStorageAbstraction obj)
		{
			try
			{
				// first generate the guid we're going to use for the filename
				Guid guid = System.Guid.NewGuid();

				string region = Convert.ToString(obj.functionalmodule);
				string filename = guid.ToString() + "." + obj.consumingtype;

				// make the directory location
				Helper.CreateDirectoriesInPath(basePath + region);

				// build the full path
				string path = System.IO.Path.Combine(basePath, region, filename);
				string passphrase = string.Empty;
				string fromFile = obj.filename;
				obj.cachedfilelocation = path;
				obj.guid = guid;

				if(obj.encrypt)
				{
					System.Security.Cryptography.RijndaelManaged rmCrypto = new System.Security.Cryptography.RijndaelManaged();
					rmCrypto.Mode = System.Security.Cryptography.CipherMode.CBC;
					byte[] salt = System.Text.Encoding.ASCII.GetBytes(guid.ToString());
					passphrase = ValtaTo.Utilities.Helper.GetNodeConfigurationAppSetting("AppCustomerGuid");
					PasswordDeriveBytes pdb = new PasswordDeriveBytes(passphrase, salt,"SHA1",2);
					System.Security.Cryptography.ICryptoTransform encTransform  = rmCrypto.CreateEncryptor(pdb.GetBytes(32),pdb.GetBytes(16));

					System.IO.FileStream final = new FileStream(path, FileMode.Create, FileAccess.Write);
					CryptoStream cs = new CryptoStream(final,encTransform,CryptoStreamMode.Write);
					obj.cs = cs;
					obj.Id = AbstractionDAL.CreateObject(filename, "false", obj.functionalmodule.ToString(), true, passphrase, fromFile, -1);
				}
				else
				{
					// StructuredReports are the only case in which the current file is named the same as the cached file
					if (!obj.functionalmodule.ToString().Equals("StructuredReportPdf"))
					{
						FileStream final = new FileStream(path, FileMode.Create, FileAccess.Write);
						obj.fs = final;
					}
					obj.Id = AbstractionDAL.CreateObject(filename, "false", obj.functionalmodule.ToString(), false, passphrase, fromFile, -1);
				}
			}						
			catch(Exception e)
			{
				TracerHelper.Error("Exception in AbstractionBL.CreateObject : " + e?.ToString(), "Platform", "CreateTemporaryStreamWriter");
				throw;
			}
			return obj;
		}

		/// <summary>
		/// Closes the temporary stream writer of the object and uploads the written file to the cloud if that is configured.
		/// </summary>
		public static void CloseTemporaryStreamWriter(DataTransferObjects.DTO_ObjectStorageAbstraction obj)
		{
			try
			{
				string region = Convert.ToString(obj.functionalmodule);
				string filename = obj.guid + "." + obj.consumingtype;
                string abspath = Path.Combine( basePath, region, filename);
				obj.cachedfilelocation = abspath;
				if (obj.encrypt)
				{
					obj.cs.Close();
				}
				else
				{
					// StructuredReports are the only case in which the current file is named the same as the cached file
					if (!obj.functionalmodule.ToString().Equals("StructuredReportPdf"))
					{
						obj.fs.Close();
					}
				}
				if (Helper.GetNodeConfigurationAppSetting("UploadToCloud").ToLower().Equals("true"))
				{
					UploadToCloud(obj);
					AbstractionDAL.UpdateOnCloudStatus(filename, "true");
				}							
			}						
			catch(Exception e)
			{
				TracerHelper.Error("Exception in AbstractionBL.CloseTemporaryStreamWriter : " + e?.ToString(), "Platform", "CloseTemporaryStreamWriter");
			}
		}

	    public static async Task<StringBuilder> StartPDFProcessing(RequestPdfCreate request, string tempFileName, StringBuilder issues)
	    {
		    StringBuilder stdOut = new StringBuilder();
		    try
		     {
			var pdfApp = Helper.ConvertToString(Helper.GetNodeConfigurationAppSetting("PdfApp"));
 			TracerHelper.Info("HLPDF path is " + pdfApp, "Platform","StartPDFProcessing");
			if (string.IsNullOrEmpty(pdfApp))
			{
				pdfApp = "C:\\ValtaTo\\PDF\\hlpdf.js";
			}

			await Task.Run(() => WritePDFFile(request, tempFileName));

			var process = new System.Diagnostics.Process()
			{
				StartInfo =
				{

					WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden,
					FileName = OperatingSystem.IsWindows() ? @"C:\Program Files\nodejs\node.exe" : "node",
					ArgumentList = { pdfApp, tempFileName },
					RedirectStandardOutput = true,
					RedirectStandardError = true,
					UseShellExecute = false,
				}
			};
			process.Start();

			// Read outputs
			var outputTask = process.StandardOutput.ReadToEndAsync();
			var errorTask = process.StandardError.ReadToEndAsync();
			var output = await outputTask;
			var error = await errorTask;

			// Wait for exit
			process.WaitForExit();
			stdOut.AppendLine(output);
			if (!string.IsNullOrWhiteSpace(error))
			{
				stdOut.AppendLine("STDERR: " + error);
			}
			stdOut.Append(issues);
		    }
		    catch (Exception e)
		    {
			    TracerHelper.Error("Error in StartPDFProcessing task: " + e.Message + " issues: " + stdOut?.ToString(), "Platform", "StartPDFProcessing");
		    }

		    return stdOut;
	    }

	    private static void WritePDFFile(RequestPdfCreate request, string tempFileName)
	    {
			// write the JSON to a temp file
			var json = JsonConvert.SerializeObject(request);			
			StreamWriter objStreamWriter = System.IO.File.CreateText(tempFileName);
			objStreamWriter.WriteLine("module.exports =" + json);
			objStreamWriter.Close();
	    }

		/// <summary>
		/// Stores an object in the local cache under a new GUID file name, encrypted if requested,
		/// either from its memory stream or from its temporary file. Uploads it to the cloud if that is configured,
		/// and records it in the abstraction table.
		/// </summary>
		public static DataTransferObjects.DTO_ObjectStorageAbstraction CreateObject(DataTransferObjects.DTO_ObjectStorageAbstraction obj)
		{
			var encyptionKey = string.Empty;
			try
			{
				TracerHelper.Info("Initiating Object Generation", "Platform", "CreateObject");
				// first generate the guid we're going to use for the filename
				Guid guid = System.Guid.NewGuid();

				string region = Convert.ToString(obj.functionalmodule);
				string filename = guid.ToString() + "." + obj.consumingtype;

				// make the directory location
				Helper.CreateDirectoriesInPath(basePath + region);

				// build the full path
				string path = System.IO.Path.Combine(basePath, region, filename);

				// now save the file
				string tempFilePath = obj.tempfilepath;
				string fromFile = obj.fromFile;
				if(obj.encrypt)
				{
					// do encryption
					System.Security.Cryptography.RijndaelManaged rmCrypto = new System.Security.Cryptography.RijndaelManaged();
					rmCrypto.Mode = System.Security.Cryptography.CipherMode.CBC;
					byte[] salt = System.Text.Encoding.ASCII.GetBytes(guid.ToString());
					encyptionKey = ValtaTo.Utilities.Helper.GetNodeConfigurationAppSetting("AppCustomerGuid");
                    PasswordDeriveBytes pdb = new PasswordDeriveBytes(encyptionKey, salt,"SHA1",2);
					System.Security.Cryptography.ICryptoTransform encTransform  = rmCrypto.CreateEncryptor( pdb.GetBytes(32), pdb.GetBytes(16));

					// we have two options: the ms is available or there is a file with a path
					using(FileStream final = new FileStream(path, FileMode.Create, FileAccess.Write))
					{
						if(obj.ms != null)
						{							
							// with the MS there is no bottleneck.
							MemoryStream mso = obj.ms;
							CryptoStream cs = new CryptoStream(final,encTransform, CryptoStreamMode.Write);
							mso.WriteTo(cs);
							cs.FlushFinalBlock();
							cs.Close();
						}
						else if(!tempFilePath.Equals(string.Empty))
						{
							// with that there limitation of free space for processing, so we use our memory as a bridge.
							CryptoStream cs = new CryptoStream(final,encTransform, CryptoStreamMode.Write);							
							var tempMemoryStreamForEncryption = new MemoryStream();
							using(FileStream fs = File.OpenRead(tempFilePath))
							{
								tempMemoryStreamForEncryption.SetLength(fs.Length);
								fs.Read(tempMemoryStreamForEncryption.GetBuffer(), 0, (int)fs.Length);
							}
							tempMemoryStreamForEncryption.WriteTo(cs);
							cs.FlushFinalBlock();
							tempMemoryStreamForEncryption.Close();
							cs.Close();
						}
					}
				}
				else
				{
					// there is a cluster of sentances, that write the to the disk.
					if(obj.ms != null)
					{
						using(FileStream final = new FileStream(Path.Combine(basePath,region,filename),FileMode.Create,FileAccess.Write))
						{
							obj.ms.WriteTo(final);
							final.Close();
						}
					}
					else if(!tempFilePath.Equals(string.Empty))
					{
						File.Copy(tempFilePath, path);
					}
				}
				obj.guid = guid;
				obj.cachedfilelocation = path;
				TracerHelper.Info("Made a local copy of object, encrypted or otherwise.", "Platform","CreateObject");
				// we want to also upload it
				if(Helper.GetNodeConfigurationAppSetting("UploadToCloud").ToLower().Equals("true"))
				{
					UploadToCloud(obj);
					if (obj.originalFileSize == 0 && obj.ms != null)
					{
						obj.originalFileSize = obj.ms.Length;
					}
					obj.Id = AbstractionDAL.CreateObject(filename, "true", obj.functionalmodule.ToString(), obj.encrypt, encyptionKey, fromFile, obj.originalFileSize);
				    TracerHelper.Info("Object ID (CloudUpload): "+obj.Id.ToString(), "Platform","CreateObject");

				}
				else
				{
					if (obj.originalFileSize == 0 && obj.ms != null)
					{
						obj.originalFileSize = obj.ms.Length;
					}
					obj.Id = AbstractionDAL.CreateObject(filename, "false", obj.functionalmodule.ToString(), obj.encrypt, encyptionKey, fromFile, obj.originalFileSize);
				    TracerHelper.Info("Object ID (No CloudUpload): "+obj.Id.ToString(), "Platform","CreateObject");
				}
			}						
			catch(Exception e)
			{
				TracerHelper.Error("Exception in AbstractionBL.CreateObject : " + e?.ToString(), "Platform", "CreateObject");
                throw new Exception("Exception in AbstractionBL.CreateObject", e);
			}

			TracerHelper.Info("Final Object's ID: "+obj.Id.ToString(), "Platform","CreateObject");
			return obj;
		}

		/// <summary>
		/// Read an object, we can't track tags at this time, it's not really needed since the filename is the guid.
		/// </summary>
		public static DataTransferObjects.DTO_ObjectStorageAbstraction ReadObject(DataTransferObjects.DTO_ObjectStorageAbstraction obj)
		{
			try
			{
				// check in cache
				obj = ReadFromCache(obj);
				if(!obj.objectfound && Helper.GetNodeConfigurationAppSetting("UploadToCloud").ToLower().Equals("true"))
				{
					ReadFromCloud(obj);
					obj = ReadFromCache(obj);
				}
			}						
			catch(Exception e)
			{
				TracerHelper.Error("Exception in AbstractionBL.ReadObject : " + e?.ToString(), "Platform", "ReadObject");
				throw e;
			}
			return obj;
		}

		/// <summary>
		/// Used to check if the file needed is presented in the local cache.
		/// </summary>
		protected static DataTransferObjects.DTO_ObjectStorageAbstraction ReadFromCache(DataTransferObjects.DTO_ObjectStorageAbstraction obj)
		{
			try
			{			
				string region = Convert.ToString(obj.functionalmodule);
				string filename = obj.guid + "." + obj.consumingtype;
				string path = System.IO.Path.Combine(basePath, region, filename);	
			
				string passphrase = string.Empty;
					passphrase = ValtaTo.Utilities.Helper.GetNodeConfigurationAppSetting("AppCustomerGuid");
				if(obj.encrypt)
				{
					System.Security.Cryptography.RijndaelManaged rmCrypto = new System.Security.Cryptography.RijndaelManaged();
					rmCrypto.Mode = System.Security.Cryptography.CipherMode.CBC;
					byte[] salt = System.Text.Encoding.ASCII.GetBytes(obj.guid.ToString());
					PasswordDeriveBytes pdb = new PasswordDeriveBytes(passphrase, salt,"SHA1",2);
					System.Security.Cryptography.ICryptoTransform decTransform  = rmCrypto.CreateDecryptor( pdb.GetBytes(32), pdb.GetBytes(16));

					string[] files = Directory.GetFiles(Path.Combine(basePath, region), filename);
					if(files != null)
					{
						path = files.FirstOrDefault();
					}

					if(File.Exists(path))
					{
						byte[] data;
						DTO_ObjectStorageAbstraction abs = AbstractionDAL.ReadALObjectFromDBUsingFileName(filename);
						using(FileStream final = new FileStream(path, FileMode.Open))
						{
							data = new byte[abs.originalFileSize > 0 ? abs.originalFileSize : 0];
							CryptoStream cs = new CryptoStream(final,decTransform,CryptoStreamMode.Read);
							if (abs.originalFileSize <= 0)
							{
								MemoryStream plain = new MemoryStream();
								cs.CopyTo(plain);
								data = plain.ToArray();
							}
							int bytesRead = 0;
							int read;
							while (bytesRead < data.Length && (read = cs.Read(data, bytesRead, data.Length - bytesRead)) > 0)
							{
								bytesRead += read;
							}
                            try
                            {
                                cs.Close();
                                final.Close();
                            }
                            catch (ObjectDisposedException ode)
                            {
                                TracerHelper.Info(path + ": exception:" + ode.ToString(), "Platform", "ReadFromCache");
                            }
                            catch (CryptographicException ce)
                            {
                                TracerHelper.Error(path + ": exception:" + ce.ToString(), "Platform", "ReadFromCache");
                            }
						}
						obj.consumingtype = path.LastIndexOf('.')>=0 ? path.Substring(path.LastIndexOf('.')) : "";
						obj.objectfound = true;
						obj.readobjectbuffer = data;
						obj.originalFileSize = abs.originalFileSize;
						obj.fromFile = abs.fromFile;
						obj.filename = filename;
						obj.ms = new MemoryStream(obj.readobjectbuffer);
					}
					else
					{
						obj.objectfound = false;
					}
				}
				else
				{
					string[] files = Directory.GetFiles(Path.Combine(basePath, region), filename);
					if (files != null)
					{
						path = files.FirstOrDefault();
					}
					if(File.Exists(path))
					{
						byte[] data;
						using(FileStream final = new FileStream(path, FileMode.Open))
						{
							data = new byte[final.Length];
							final.Read(data,0,(int)final.Length);
							final.Close();
						}
						DTO_ObjectStorageAbstraction abs = AbstractionDAL.ReadALObjectFromDBUsingFileName(filename);
						obj.objectfound = true;
						obj.readobjectbuffer = data;
						obj.consumingtype = path.Substring(path.LastIndexOf('.'));
						obj.originalFileSize = abs.originalFileSize;
						obj.fromFile = abs.fromFile;
						obj.filename = filename;
					}
					else
					{
						obj.objectfound = false;
					}
				}
			}
			catch(Exception e)
			{
				TracerHelper.Error("Exception in AbstractionBL.ReadObject : " + e?.ToString(), "Platform", "ReadFromCache");
				throw e;
			}
			return obj;
		}

		/// <summary>
		/// To extract the metadata for an entry.
		/// </summary>
		public static ValtaTo.DataTransferObjects.DTO_ObjectStorageAbstraction ReadALObjectFromDBUsingFileName(string filename)
		{
			try
			{
				return AbstractionDAL.ReadALObjectFromDBUsingFileName(filename);			
			}											
			catch (Exception ex)
			{
				TracerHelper.Error(ex.Message + " Error while extracting metadata for file Name: "+ filename, "Platform", "ReadALObjectFromDBUsingFileName");
				return null;
			}
		}

		/// <summary>
		/// Updating an object is not supported.
		/// </summary>
		public static void UpdateObject()
		{
			throw new Exception("Object update not supported");
		}

		/// <summary>
		/// Removes the record of the object; its files are removed later by the cleanup routine.
		/// </summary>		
		public static void DeleteObject(DataTransferObjects.DTO_ObjectStorageAbstraction obj)
		{
			try
			{
				string filename = obj.guid.ToString() + "." + obj.consumingtype;
				TransactionOptions transactionOptions = CustomTransactionOptions.CreateReadCommitedTransactionOptions();	
				using(TransactionScope transctionScope = new TransactionScope(TransactionScopeOption.Required, transactionOptions)) 
				{
					AbstractionDAL.DeleteObject(filename);				
					// we do not remove anything from Cloud, there is a cleanup routine that runs once a day.
					// We do not remove Object from the disk, it is done in a later phase.
					// Scenario: an action was perfomed, ID was returned Object removed, and the UI try to get a hold of the file, and can't find it, hopefully this never happens.
					transctionScope.Complete();
				}
			}
			catch(Exception e)
			{
				TracerHelper.Error("Exception in AbstractionBL.DeleteObject : " + e?.ToString(), "Platform", "DeleteObject");
			}
		}

		/// <summary>
		/// Removes the records of all the objects that were created from the given source file.
		/// </summary>
		public static void DeleteObjectBySourceFilename(string fromFileName)
		{
			try
			{
				AbstractionDAL.DeleteObjectsBySourceFilename(fromFileName);            
			}
			catch(Exception e)
			{
				TracerHelper.Error("Exception in AbstractionBL.DeleteObject : " + e?.ToString(), "Platform", "DeleteObjectBySourceFilename");
			}
		}

		public static void UploadToCloud(DataTransferObjects.DTO_ObjectStorageAbstraction obj)
		{
			try
			{				
				var inputParameter = new JObject();
				inputParameter.Add("region", (string) AppSettingBL.GetAppSettingValue(
					"aws-region-endpoint", "us-east-1", false));
				CloudConnector cloudConnector = CloudConnectorFactoryBL.getCloudConnector(inputParameter);
				cloudConnector.obtainSessionCredentials("roundtrip");

				string filePath = obj.cachedfilelocation;
				string path = Path.Combine(filePath);

				string filename = obj.functionalmodule.ToString() + "/" + obj.guid + "." + obj.consumingtype;
				cloudConnector.uploadFile(path, filename).GetAwaiter().GetResult();	
			}
			catch(Exception e)
			{
				TracerHelper.Error("Exception in AbstractionBL.UploadToCloud : " + e?.ToString(), "Platform", "UploadToCloud");
				ErrorHandler.AppHandleError(e, "Internal User");
				throw new Exception("Exception in AbstractionBL.UploadToCloud", e);
			}
		}

		public static void ReadFromCloud(DataTransferObjects.DTO_ObjectStorageAbstraction obj)
		{
			try
			{				
				var inputParameter = new JObject();
				inputParameter.Add("region", (string) AppSettingBL.GetAppSettingValue(
					"aws-region-endpoint", "us-east-1", false));
				CloudConnector cloudConnector = CloudConnectorFactoryBL.getCloudConnector(inputParameter);
				cloudConnector.obtainSessionCredentials("roundtrip");

				string toFilePath = basePath + obj.functionalmodule.ToString();
				string filePath = obj.functionalmodule.ToString() + "/" + obj.guid  + "." + obj.consumingtype;
				cloudConnector.downloadFile(filePath,toFilePath,CloudFileDownloadOverwriteOptions.DO_NOT_OVERWRITE);
			}
			catch(Exception e)
			{
				TracerHelper.Error("Exception in AbstractionBL.UploadToCloud : " + e?.ToString(), "Platform", "ReadFromCloud");
				ErrorHandler.AppHandleError(e, "Internal User");
				throw new Exception("Exception in AbstractionBL.UploadToCloud", e);
			}
		}

		public static void DeleteFromCloud(Dictionary<string, ArrayList> delfiles)
		{
			var inputParameter = new JObject();
			inputParameter.Add("region", (string) AppSettingBL.GetAppSettingValue(
				"aws-region-endpoint", "us-east-1", false));
			CloudConnector cloudConnector = CloudConnectorFactoryBL.getCloudConnector(inputParameter);
			cloudConnector.obtainSessionCredentials("roundtrip");
			foreach (KeyValuePair<string, ArrayList> slot in delfiles)
			{
				string path = slot.Key;
				ArrayList delFilenames = slot.Value;
				foreach (string filename in delFilenames)
				{
					cloudConnector.deleteFile(path,filename);
				}
			}
		}
	}
}
