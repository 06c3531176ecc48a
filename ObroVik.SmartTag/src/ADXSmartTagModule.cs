using System;
using System.IO;
using System.ComponentModel;
using System.Reflection;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ObroVik.Projects.Common;
using System.Xml;
using System.Text;
using System.Configuration.Install;

namespace ObroVik.SmartTag{
/// <summary>
/// Represents an Add-in Express smart tag module.
/// </summary>
/// <seealso cref="ADXSmartTagInitialize_EventHandler"/>
/// <seealso cref="ADXError_EventHandler"/>
/// <seealso cref="ADXSmartTagUIList"/>
/// <seealso cref="ADXSmartTagVerbList"/>
/// <seealso cref="ADXSmartTagDataList"/>
/// <seealso cref="ADXSmartTagParserProperties"/>
/// <seealso cref="ADXSmartTagRecognizerProperties"/>
/// <seealso cref="ADXRegistrationProperties"/>
/// <seealso cref="ADXSmartTagDestinationApplication"/>
[
Designer("ObroVik.Design.ADXSmartTagModuleDesigner, ObroVik.Design.2005",  typeof(System.ComponentModel.Design.IRootDesigner)),
System.ComponentModel.Design.Serialization.DesignerSerializer(
   "ObroVik.Design.ADXLocalizedStringsCodeDomSerializer, ObroVik.Design.2005",
   "System.ComponentModel.Design.Serialization.CodeDomSerializer, System.Design"),
ToolboxItem(false), 
Guid("A7454E78-030D-4270-8C42-909B1DE21DD9")
]
public class ADXSmartTagModule : Component
{
	/// <summary>
	/// Set by the first Dispose(true) and never cleared, so later Dispose(true) calls skip straight
	/// to the base class.
	/// </summary>
	private bool disposed = false;
	private System.ComponentModel.IContainer components = null;
	/// <summary>
	/// Both lists are created in InitializeComponent, and their property setters replace null with
	/// an empty list, so Dispose and DoError use them without a null check.
	/// </summary>
	private ADXLocalizedList description = null;
	private ADXLocalizedList libraryName = null;
	private bool useShim = false;
	/// <summary>
	/// Kept free of spaces by the NamespaceURI setter; it starts empty, matching the property's
	/// DefaultValue.
	/// </summary>
	private string namespaceURI = "";

    /// <summary>
    /// The current ADXSmartTagModule instance within a form/project . Read-only.
    /// </summary>
	public static ADXSmartTagModule CurrentInstance;

	/// <summary>
	/// Creates an instance of the ADXSmartTagModule class.
	/// </summary>
	public ADXSmartTagModule()
	{
       // Every construction overwrites the static CurrentInstance, including the temporary module
       // ADXSmartTagRegister creates through Activator, so the field holds the most recently built
       // module.
       CurrentInstance = this;
	   InitializeComponent();
	}

	/// <summary>
	/// Releases the resources (other than memory) used by the ADXSmartTagModule.
	/// </summary>
	~ADXSmartTagModule()
	{
        // Runs only when the module was never disposed through Component.Dispose, which suppresses
        // finalization after calling Dispose(true).
        Dispose(false);
	}

	/// <summary>
	/// Releases unmanaged and – optionally - managed resources used by the ADXSmartTagModule.
	/// </summary>
	protected override void Dispose( bool disposing )
	{
		// The disposed flag makes a second Dispose(true) skip the clearing and container
		// teardown. The finalizer passes false, so it touches no managed object.
		if( disposing && !disposed)
		{
			disposed = true;
			// The lists are emptied in place, so a caller still holding the object returned by
			// LibraryName or Description sees it empty afterwards.
			libraryName.Clear();
			description.Clear();
			// This class returns null from GetContainer, so the teardown below runs only when a
			// derived class overrides it with a host container.
			if (this.GetContainer() != null) 
			{
				// Each pass takes the first component, removes it from the container and then
				// disposes it, so the count drops by one per pass; an exception from one component
				// is swallowed so the others still get disposed.
				while (this.GetContainer().Components.Count > 0)
				{
					try
					{
						IComponent disposal = this.GetContainer().Components[0];
						this.GetContainer().Remove(disposal);
						disposal.Dispose();
					}
					catch
					{
					}
				}
			}
		}
		// Always reached, including on repeated calls and finalizer runs; with disposing true the
		// base Component removes itself from its site's container and raises Disposed.
		base.Dispose( disposing );
	}

	#region Component Designer generated code
	/// <summary>
	/// Required method for Designer support - do not modify
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
		components = new System.ComponentModel.Container();
		libraryName = new ObroVik.SmartTag.ADXLocalizedList();
        description = new ObroVik.SmartTag.ADXLocalizedList();
	}
	#endregion

	/// <summary>
	/// Get a host form container component.
	/// </summary>
	public virtual IContainer GetContainer()
	{
		// Derived classes override this to give Dispose a container to tear down.
		return null;
	}

	/// <summary>
	/// Returns or sets a boolean value indicating whether the Smart Tag module uses a shim.
	/// </summary>
	[
	Browsable(false),
	DefaultValue(false),
	System.ComponentModel.Description("Returns or sets a boolean value indicating whether the Smart Tag module uses a shim."),
	Obsolete("The 'UseShim' property is deprecated in the current Add-in Express version. Please use the Add-in Express loader as a shim for your project.")
	]
	public bool UseShim 
	{
        get
		{
			return this.useShim; 
		}
		set
		{
			this.useShim = value; 
		}
	}

	/// <summary>
	/// Defines the user friendly name of the smart tag library.
	/// </summary>
	[
	Browsable(true),
	DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
	TypeConverter("ObroVik.Design.ADXLocalizedStringsConverter, ObroVik.Design.2005"),
	System.ComponentModel.Description("The name of the smart tag library.")
	]
	public ADXLocalizedList LibraryName 
	{
		get
		{
			return this.libraryName; 
		}
		set
		{
			// A null assignment stores a fresh empty list instead, so the getter never returns
			// null; DoError formats this value into its dialog text.
			this.libraryName = value; 
			if (this.libraryName == null) 
			{
				this.libraryName = new ADXLocalizedList();
			};
		}
	}

	/// <summary>
	/// Defines the description of the smart tag library.
	/// </summary>
	[
	Browsable(true),
	DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
	TypeConverter("ObroVik.Design.ADXLocalizedStringsConverter, ObroVik.Design.2005"),
	System.ComponentModel.Description("The description of the smart tag library.")
	]
	public ADXLocalizedList Description 
	{
		get
		{
			return this.description; 
		}
		set
		{
			// Same null rule as LibraryName: the getter never yields null.
			this.description = value; 
			if (this.description == null) 
			{
				this.description = new ADXLocalizedList();
			};
		}
	}

    /// <summary>
	/// Defines the XML namespace of the smart tag library.
	/// </summary>
	[
	Browsable(true),
	System.ComponentModel.Description("A string that represents the unique name of the Smart Tag module."),
	DefaultValue("")
	]
	public string NamespaceURI 	
	{
		get { return namespaceURI; }
        set 
		{ 
			if (value != null)
			{
				// Every space is removed, not only leading and trailing ones: 'urn:my tags'
				// becomes 'urn:mytags'. Tabs and other whitespace are kept.
				namespaceURI = value.Replace(" ", "");
			}
			else
			{
				// Null is stored as an empty string, so the getter never returns null.
				namespaceURI = string.Empty;
			}			
		}
	}

 #region "Events"

	/// <summary>
	/// Occurs when the smart tag library is connected.
	/// </summary>
    /// <seealso cref="ADXSmartTagInitialize_EventHandler"/>
	[System.ComponentModel.Description("Occurs when the smart tag library is connected."), System.ComponentModel.Category("Smart Tag")]
	public event ADXSmartTagInitialize_EventHandler RecognizerInitialize;

   /// <summary>
	/// Occurs when the smart tag library is disconnected.
	/// </summary>
	[System.ComponentModel.Description("Occurs when the smart tag library is disconnected."), System.ComponentModel.Category("Smart Tag")]
	public event System.EventHandler RecognizerFinalize;

	/// <summary>
	/// Occurs when an exception is raised by the smart tag library.
	/// </summary>
    /// <seealso cref="ADXError_EventHandler"/>
	[System.ComponentModel.Description("Occurs when an exception is raised by the smart tag library."), System.ComponentModel.Category("Smart Tag")]
	public event ADXError_EventHandler OnError;

	#endregion //Events

	/// <summary>
	/// Shows the error dialog.
	/// </summary>
	public void ShowErrorDialog(object sender, Exception e)
	{
		// The exception passes through ADXExternalException.Wrap before DoError, which picks the
		// message that names LibraryName only when it receives an ADXExternalException.
		DoError(sender, ADXExternalException.Wrap(e));
	}

	#region "Internal helper methods"
    /// <summary>
    /// Raises RecognizerInitialize with the sender and host application name; with no subscribers
    /// nothing is called.
    /// </summary>
    internal void DoRecognizerInitialize(object sender, string applicationName)
	{
        if (this.RecognizerInitialize != null)
        {
            this.RecognizerInitialize(sender, applicationName);
        }
    }

	/// <summary>
	/// Raises RecognizerFinalize with EventArgs.Empty; with no subscribers nothing is called.
	/// </summary>
	internal void DoRecognizerFinalize(object sender) 
	{
		if (this.RecognizerFinalize != null) 
		{			
			this.RecognizerFinalize(sender, System.EventArgs.Empty);
		}
	}
    #endregion

	/// <summary>
	/// Builds one ADXErrorEventArgs, lets an OnError handler set Handled, and shows the modal
	/// dialog only when nothing did. The dialog title calls sender.GetType(), so a null sender
	/// throws NullReferenceException whenever the dialog is reached.
	/// </summary>
	internal void DoError(object sender, Exception e) 
	{
		ADXErrorEventArgs ea = new ADXErrorEventArgs(e);
		if (this.OnError != null)
		{			
			OnError(ea);
		}
		if (!ea.Handled)
		{		
			string msg;
			// An ADXExternalException gets a message with LibraryName formatted into it; any other
			// exception type gets the fixed library-level message.
			if (e is ADXExternalException)
			{
				msg = string.Format("An error occured in the code of the {0} smart tag. See 'Details' section to get more detailed information about the error.", this.LibraryName);
			}
			else
			{
				msg = "An error occured in the code of Add-in Express .NET (Smart Tag) library. See 'Details' section to get more detailed information about the error.";
			}
			ADXExceptionManager.ShowDialog(string.Format("{0} error: the smart tag has fired an exception. ", sender.GetType().FullName) , msg, e, 
				MessageBoxButtons.OK, MessageBoxIcon.Error, ADXExceptionManager.UserErrorDefaultButton.Default);
		}
	}

	/// <summary>
	/// Determines whether the add-in is deployed as a Windows ClickOnce application.
	/// </summary>
	/// <returns>true if the add-in is deployed as a Windows ClickOnce application and the ClickOnce installation has been already completed.</returns>
	public bool IsNetworkDeployed()
	{
		// Both values must come from appconfig.xml; if either stays empty, the products.config
		// lookup is skipped and the method returns false.
		string productName = string.Empty;
		string productPublisher = string.Empty;
		try
		{
			// CodeBase is the assembly's load location as a URI, and LocalPath turns it into a
			// file path, so appconfig.xml is looked for in that folder.
			Uri codeBase = new Uri(this.GetType().Assembly.CodeBase);
			string dir = System.IO.Path.GetDirectoryName(codeBase.LocalPath);
			string appCfg = Path.Combine(dir, "appconfig.xml");
			if (File.Exists(appCfg))
			{
				XmlTextReader xtr = null;
				XmlDocument xDoc = new XmlDocument();
				try
				{
					xtr = new XmlTextReader(appCfg);
					// A null XmlResolver keeps the reader from fetching external DTDs or entities
					// while the file loads.
					xtr.XmlResolver = null;
					xDoc.Load(xtr);
				}
				finally
				{
					if (xtr != null)
					{
						xtr.Close();
					}
				}
				XmlElement docElem = xDoc.DocumentElement;
				if (docElem != null)
				{
					// Only direct children of the root are scanned. The first element named
					// 'application' supplies name and publisher, and the loop stops there even if
					// an attribute is missing.
					for (int i=0; i < docElem.ChildNodes.Count; i++)
					{
						XmlNode node = docElem.ChildNodes[i];
						if (Utilities.CompareADXStrings(node.Name, "application"))
						{
							XmlAttribute attr = node.Attributes["name"];
							if (attr != null)
							{
								productName = attr.Value;
							}

							attr = node.Attributes["publisher"];
							if (attr != null) 
							{
								productPublisher = attr.Value;
							}
							break;
						}
					}	
				}
			}
			if (productPublisher != string.Empty && productName != string.Empty)
			{
				// The roaming ApplicationData folder and its 'My ClickOnce Applications' subfolder
				// are created when absent, so a check can leave empty folders behind even when it
				// returns false.
				string lcAppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
				if (!Directory.Exists(lcAppData)) 
				{
					Directory.CreateDirectory(lcAppData);
				}
				string msAppsDir = Path.Combine(lcAppData, "My ClickOnce Applications");
				if (!Directory.Exists(msAppsDir)) 
				{
					Directory.CreateDirectory(msAppsDir);
				}
				string productsCfg = Path.Combine(msAppsDir, "products.config");
				if (File.Exists(productsCfg))
				{
					XmlTextReader xtr = null;
					XmlDocument xDoc = new XmlDocument();
					try
					{
						xtr = new XmlTextReader(productsCfg);
						xtr.XmlResolver = null;
						xDoc.Load(xtr);
					}
					finally
					{
						if (xtr != null)
						{
							xtr.Close();
						}
					}
					XmlNode installedProducts = null;
					// Only the first installedProducts element found anywhere in the document is
					// searched.
					XmlNodeList iProdList = xDoc.GetElementsByTagName("installedProducts");
					if (iProdList.Count > 0)
					{
						installedProducts = iProdList[0];
						if (installedProducts.HasChildNodes)
						{
							XmlNodeList nList = installedProducts.ChildNodes;
							for (int i = 0; i < nList.Count; i++)
							{
								XmlNode iNode = nList[i];
								// A product entry counts only if it has child nodes and both its
								// name and publisher attributes match the values from
								// appconfig.xml; the first such entry returns true.
								if (iNode.HasChildNodes && Utilities.CompareADXStrings(iNode.Name, "product"))
								{
									XmlAttribute attr = iNode.Attributes["name"];
									if (attr != null && Utilities.CompareADXStrings(attr.Value, productName))
									{										
										attr = iNode.Attributes["publisher"];
										if (attr != null && Utilities.CompareADXStrings(attr.Value, productPublisher))
										{
											return true;							
										}
									}
								}
							}
						}
					}
				}
			}
		}
		catch
		{
		}			
		// Reached when no matching product was found or when anything above threw, since the empty
		// catch turns every failure, such as malformed XML or a denied folder, into false.
		return false;
	}

	/// <summary>
	/// Only for the ClickOnce application: searches for updates, downloads them if available, and returns with no message boxes.
	/// </summary>
    public void CheckForUpdates()
	{
        // Passes false for both flags, so StartUpdates skips its checkOnly and silent launches and
        // goes straight to the final unwaited launch of the generated shortcut.
        this.StartUpdates(false, false);
	}

	/// <summary>
	/// Reads the same application element as IsNetworkDeployed plus providerUrl, culture,
	/// processorArchitecture and publicKeyToken, then writes a .appref-ms shortcut for the matching
	/// installed product. It marks that product with runUpdates set to true in products.config and
	/// starts the shortcut through the shell. True comes back only from the checkOnly or silent
	/// branch when the launcher's recorded exit code is 10; exceptions go to DoError and every
	/// other path returns false.
	/// </summary>
	private bool StartUpdates(bool silent, bool checkOnly)
	{
		string productName = string.Empty;
		string productCulture = string.Empty;
		string productPublisher = string.Empty;
		string productProvider = string.Empty;
		string productPKT = string.Empty;
		string productArch = string.Empty;
		try
		{			
			Uri codeBase = new Uri(this.GetType().Assembly.CodeBase);
			string dir = System.IO.Path.GetDirectoryName(codeBase.LocalPath);
			string appCfg = Path.Combine(dir, "appconfig.xml");
			if (File.Exists(appCfg))
			{
				XmlTextReader xtr = null;
				XmlDocument xDoc = new XmlDocument();
				try
				{
					xtr = new XmlTextReader(appCfg);
					xtr.XmlResolver = null;
					xDoc.Load(xtr);
				}
				finally
				{
					if (xtr != null)
					{
						xtr.Close();
					}
				}
				XmlElement docElem = xDoc.DocumentElement;
				if (docElem != null)
				{
					for (int i=0; i < docElem.ChildNodes.Count; i++)
					{
						XmlNode node = docElem.ChildNodes[i];
						if (Utilities.CompareADXStrings(node.Name, "application"))
						{
							XmlAttribute attr = node.Attributes["name"];
							if (attr != null)
							{
								productName = attr.Value;
							}
							attr = node.Attributes["publisher"];
							if (attr != null) 
							{
								productPublisher = attr.Value;
							}
							attr = node.Attributes["providerUrl"];
							if (attr != null) 
							{
								productProvider = attr.Value;
							}
							attr = node.Attributes["culture"];
							if (attr != null) 
							{
								productCulture = attr.Value;
							}
							attr = node.Attributes["processorArchitecture"];
							if (attr != null) 
							{
								productArch = attr.Value;
							}
							attr = node.Attributes["publicKeyToken"];
							if (attr != null) 
							{
								productPKT = attr.Value;
							}
							break;
						}
					}	
				}
			}
			// providerUrl is required too because it begins the shortcut text; culture, key token
			// and architecture may stay empty and then appear with empty values.
			if (productPublisher != string.Empty && productName != string.Empty && productProvider != string.Empty)
			{
				string lcAppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
				if (!Directory.Exists(lcAppData)) 
				{
					Directory.CreateDirectory(lcAppData);
				}
				string msAppsDir = Path.Combine(lcAppData, "My ClickOnce Applications");
				if (!Directory.Exists(msAppsDir)) 
				{
					Directory.CreateDirectory(msAppsDir);
				}
				string productsCfg = Path.Combine(msAppsDir, "products.config");
				if (File.Exists(productsCfg))
				{
					XmlTextReader xtr = null;
					XmlDocument xDoc = new XmlDocument();
					try
					{
						xtr = new XmlTextReader(productsCfg);
						xtr.XmlResolver = null;
						xDoc.Load(xtr);
					}
					finally
					{
						if (xtr != null)
						{
							xtr.Close();
						}
					}
					XmlNode installedProducts = null;
					XmlNodeList iProdList = xDoc.GetElementsByTagName("installedProducts");
					if (iProdList.Count > 0)
					{
						installedProducts = iProdList[0];
						if (installedProducts.HasChildNodes)
						{
							XmlNodeList nList = installedProducts.ChildNodes;
							for (int i = 0; i < nList.Count; i++)
							{
								XmlNode iNode = nList[i];
								if (iNode.HasChildNodes && Utilities.CompareADXStrings(iNode.Name, "product"))
								{
									XmlAttribute attr = iNode.Attributes["name"];
									if (attr != null && Utilities.CompareADXStrings(attr.Value, productName))
									{										
										attr = iNode.Attributes["publisher"];
										if (attr != null && Utilities.CompareADXStrings(attr.Value, productPublisher))
										{
											// The shortcut sits beside the assembly and is named
											// after the product: a product named 'Tags' gives
											// 'Tags.appref-ms' in dir.
											string appRef = Path.Combine(dir, productName + ".appref-ms");        
											// For providerUrl 'P', name 'N', culture 'neutral',
											// token 'abc' and architecture 'msil', the text is
											// 'P#N, Culture=neutral, PublicKeyToken=abc,
											// processorArchitecture=msil'.
											string productUrl = productProvider + "#" + productName +  ", Culture=" + productCulture + ", PublicKeyToken=" + productPKT + ", processorArchitecture=" + productArch;
											Byte[] productUrlBytes;
											productUrlBytes = Encoding.Unicode.GetBytes(productUrl);
											if (productUrlBytes.Length > 0) 
											{
												FileStream tempAppRef = null;
												try
												{
													// FileMode.Create truncates any earlier shortcut of
													// the same name before writing.
													tempAppRef = new FileStream(appRef, FileMode.Create, FileAccess.ReadWrite);
													// 0xFF 0xFE is the UTF-16 little-endian byte order
													// mark, matching the Encoding.Unicode bytes written
													// next, so the file reads as UTF-16 text.
													tempAppRef.WriteByte(0xFF);
													tempAppRef.WriteByte(0xFE);				
													tempAppRef.Write(productUrlBytes, 0, productUrlBytes.Length);
													tempAppRef.Flush();
												}
												finally
												{
													if (tempAppRef != null)
													{
														tempAppRef.Close();
														tempAppRef.Dispose();
													}
												}
											}
											// If the shortcut can't be seen after writing, the
											// else branch throws an ApplicationException, which
											// the outer catch reports through DoError.
											if (File.Exists(appRef))
											{
												// runUpdates is added when absent and overwritten
												// when present, always with 'true', and the whole
												// products.config document is then saved back as
												// indented UTF-8.
												attr = iNode.Attributes["runUpdates"];
												if (attr == null)
												{
													attr = xDoc.CreateAttribute("runUpdates");
													attr.Value = "true";
													iNode.Attributes.Append(attr);
												}
												else
												{
													attr.Value = "true";
												}
												XmlTextWriter xtw = null;
												try
												{
													xtw = new XmlTextWriter(productsCfg, Encoding.UTF8);
													xtw.Formatting = System.Xml.Formatting.Indented;
													xDoc.WriteTo(xtw);
													xtw.Flush();
												}
												finally
												{
													if (xtw != null)
													{
														xtw.Close();
													}
												}
												// The checkOnly branch starts the shortcut hidden
												// through the shell and then waits for a process
												// named 'adxlauncher', polling up to 20 times 500 ms
												// apart, about 10 seconds at most, before giving up.
												if (checkOnly)
												{
													Process process = null;
													try
													{
														process = new Process();
														process.StartInfo.FileName = appRef;
														process.StartInfo.UseShellExecute = true;
														process.StartInfo.RedirectStandardOutput = false;
														process.EnableRaisingEvents = true;
                                                        process.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
														process.Start();
														int tryCount = 0; Process[] processes = null;
														while ((processes == null || processes.Length == 0) && tryCount < 20)
														{
															tryCount++;
															System.Threading.Thread.Sleep(500);
															processes = Process.GetProcessesByName("adxlauncher");
														}
														if (processes != null && processes.Length > 0)
														{
															processes[0].EnableRaisingEvents = true;
															// exitCode is set only by p_Exited, which is
															// attached here to the first launcher process found
															// before waiting on it.
															processes[0].Exited += new System.EventHandler(this.p_Exited);
															processes[0].WaitForExit();
															if (this.exitCode == 10)
															{
																return true;
															}
														}
														// This break leaves the product loop, so after a
														// checkOnly launch the silent and final launches are
														// never reached and the method returns false unless
														// the exit code was 10.
														break;
													}
													finally
													{
														// The shortcut is deleted whether or not a launcher
														// was found; a failed delete is ignored.
														if (File.Exists(appRef))
														{
															try
															{
																File.Delete(appRef);
															}
															catch
															{
															}
														}
														if (process != null)
														{
															process.Dispose();
														}
													}
												}
												// The silent branch repeats the same launch, poll,
												// wait and delete steps, and it also leaves the
												// product loop afterwards.
												if (silent)
												{
													Process process = null;
													try
													{
														process = new Process();
														process.StartInfo.FileName = appRef;
														process.StartInfo.UseShellExecute = true;
														process.StartInfo.RedirectStandardOutput = false;
														process.EnableRaisingEvents = true;
                                                        process.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
														process.Start();
														int tryCount = 0; Process[] processes = null;
														while ((processes == null || processes.Length == 0) && tryCount < 20)
														{
															tryCount++;
															System.Threading.Thread.Sleep(500);
															processes = Process.GetProcessesByName("adxlauncher");
														}
														if (processes != null && processes.Length > 0)
														{
															processes[0].EnableRaisingEvents = true;
															processes[0].Exited += new System.EventHandler(this.p_Exited);
															processes[0].WaitForExit();
															if (this.exitCode == 10)
															{
																return true;
															}
														}
														break;
													}
													finally
													{
														if (File.Exists(appRef))
														{
															try
															{
																File.Delete(appRef);
															}
															catch
															{
															}
														}
														if (process != null)
														{
															process.Dispose();
														}
													}
												}
												// Reached only when neither flag is set: the
												// shortcut starts hidden without any wait, the loop
												// is left, the file stays in place and the method
												// returns false.
												Process procHandler = null;
												try
												{
													procHandler = new Process();
													procHandler.StartInfo.FileName = appRef;
													procHandler.StartInfo.UseShellExecute = true;
													procHandler.StartInfo.RedirectStandardOutput = false;
													procHandler.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
													procHandler.Start();
													break;
												}
												finally
												{
													if (procHandler != null)
													{
														procHandler.Dispose();
													}
												}
											}
											else
											{
												throw new System.ApplicationException("The '" + System.IO.Path.GetFileName(appRef) + "' file doesn't exist in the application directory.");
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}
		catch(Exception e)
		{
			// Every failure, including a missing shortcut or an unreadable config, is shown
			// through DoError with this module as sender, so an OnError handler can suppress the
			// dialog.
			this.DoError(this, e);
		}
		return false;
	}

	/// <summary>
	/// Holds the exit code of the last launcher process handled by p_Exited; starts at 0.
	/// </summary>
	private int exitCode = 0;
	private void p_Exited(object sender, System.EventArgs e)
	{
		// Both launch branches attach this handler to the found launcher; it stores the exit code,
		// detaches itself and disposes that Process object.
		System.Diagnostics.Process process = sender as System.Diagnostics.Process;
		if (process != null)
		{
			this.exitCode = process.ExitCode;
			process.Exited -= new System.EventHandler(this.p_Exited);
			process.Dispose();
		}
	}

	/// <summary>
	/// Kills every running process named 'dfsvc'. With wait set, it polls HasExited every 500 ms
	/// for each one before moving on. The first exception ends the loop and is ignored, so later
	/// processes may stay running.
	/// </summary>
	private void KillDfSvc(bool wait)
	{
		Process[] processDfSvc = Process.GetProcessesByName("dfsvc");
		if (processDfSvc.Length > 0)
		{
			try
			{
				Process p;
				for (int i = 0; i < processDfSvc.Length; i++)
				{
					p = processDfSvc[i];
					p.Kill();
					if (wait)
					{
						while (!p.HasExited)
						{
							System.Threading.Thread.Sleep(500);
						}
					}
				}
			}
			catch
			{
			}
		}
	}

	/// <summary>
	/// Searches dir and all its subfolders for .appref-ms files and returns the first whose name
	/// without extension matches appName through CompareADXStrings. Its full path goes into
	/// iconPath, which stays untouched when nothing matches.
	/// </summary>
	private bool FindTheIcon(string appName, string dir, ref string iconPath)
	{
		string[] files =  Directory.GetFiles(dir, "*.appref-ms", SearchOption.AllDirectories);
		for (int i = 0; i < files.Length; i++)
		{
			if (Utilities.CompareADXStrings(Path.GetFileNameWithoutExtension(files[i]), appName))
			{
				iconPath = files[i];
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Determines whether the add-in is deployed as a Windows ClickOnce application.
	/// </summary>
	/// <returns>true if the add-in is deployed as a Windows ClickOnce application and the ClickOnce installation has been already completed.</returns>
	public bool IsMSINetworkDeployed()
	{
		// Delegates to Utilities with this module; no ClickOnce files are read here.
		return Utilities.IsNetworkDeployed(this);
	}

	/// <summary>
	/// Returns true if updates found
	/// </summary>
	public bool IsMSIUpdatable()
	{
		return Utilities.IsUpdatable(this);
	}

	/// <summary>
	/// Only for the MSI applications: searches for updates, downloads them if available, and returns.
	/// While the installer is running a Windows message box is displayed.
	/// </summary>
	/// <returns>A Windows message text</returns>
	public string CheckForMSIUpdates()
	{
		// The returned text comes straight from Utilities.CheckForUpdates for this module.
		return Utilities.CheckForUpdates(this);
	}

	/// <summary>
	/// Creates the launcher process under the current user
	/// </summary>
	public void CreateProcess(string fullPath)
	{
		// fullPath is handed to Utilities.CreateProcessAsUser unchanged.
		Utilities.CreateProcessAsUser(fullPath);
	}

	/// <summary>
	/// Registers the controlling class.
	/// </summary>
	public void UnmanagedCallToRegisterClass(bool mode)
	{
	}

	/// <summary>
	/// The managed code passes a type to the unmanaged code and this unmanaged code uses that type to call the com_registration_method defined.
	/// You should define the com_registration_method for the Smart Tag to specify registration functionality to be performed by a smart tag recognizer and its action classes.
	/// </summary>
	public static void ADXSmartTagRegister(Type module, Type recognizer, Type action)
	{
		// Works in up to two passes. Each pass creates the Actions and Recognizers keys named by
		// the action and recognizer GuidAttribute values under targetUser. On a WOW64 system the
		// first pass then registers all three types for the opposite hive and swaps every target
		// to the other view, and the second pass repeats the key creation there.
		bool isWow64 = false;
		bool isMachineWide = false;
		ADXSmartTagModule moduleInstance = null;
		ADXRegistryKey targetClasses = null;
		ADXRegistryKey targetUser = null;
		ADXRegistryKey targetMachine = null;
		try
		{
			bool isWindows32 = true;
			// CheckSystemWow64Support returns whether WOW64 applies and sets isWindows32, which
			// picks the 32-bit or 64-bit registry views below.
			isWow64 = Utilities.CheckSystemWow64Support(ref isWindows32);
			//HKCU\Software\Microsoft\Office\Common\Smart Tag\Actions
			//HKCU\Software\Microsoft\Office\Common\Smart Tag\Recognizers
			ADXRegistry moduleClsidKey = ADXRegistry.CurrentUser.OpenKey("Software\\Classes\\CLSID\\" + module.GUID.ToString("B"), true);
			try
			{
				// If the per-user CLSID key for the module is missing, the module is treated as
				// registered machine-wide (isMachineWide). The machine-wide ClassesRoot is then used
				// instead of HKCU\Software\Classes.
				if (moduleClsidKey.CurrentKey == null)
				{
					isMachineWide = true;
				}
			}
			finally
			{
				moduleClsidKey.Dispose();
			}
			// Machine-wide registration targets ClassesRoot, while per-user registration opens
			// Software\Classes under the current user for writing; the user and machine targets
			// match in both cases.
			if (isMachineWide)
			{
				if (isWindows32)
				{					
					targetUser = ADXRegistry.CurrentUser32;
					targetClasses = ADXRegistry.ClassesRoot32;
					targetMachine = ADXRegistry.LocalMachine32;
				}
				else
				{					
					targetUser = ADXRegistry.CurrentUser64;
					targetClasses = ADXRegistry.ClassesRoot64;
					targetMachine = ADXRegistry.LocalMachine64;
				}
			}
            else
			{
				if (isWindows32) 
				{					
					targetUser = ADXRegistry.CurrentUser32;
					targetMachine = ADXRegistry.LocalMachine32;
					targetClasses = ADXRegistry.CurrentUser32.OpenSubKey("Software\\Classes", true);
				}
				else
				{					
					targetUser = ADXRegistry.CurrentUser64;
					targetMachine = ADXRegistry.LocalMachine64;
					targetClasses = ADXRegistry.CurrentUser64.OpenSubKey("Software\\Classes", true);
				}
			}
			string smartTagGUID = string.Empty;
			string smartActionGUID = string.Empty;
			// Only the first GuidAttribute on each type is used, matched by full type name; a type
			// without one leaves its GUID empty and neither smart tag key is created.
			object[] attrs = recognizer.GetCustomAttributes(false);
			foreach (System.Attribute attr in attrs)
			{
				if (Utilities.CompareADXStrings(attr.GetType().FullName, "System.Runtime.InteropServices.GuidAttribute"))
				{
					smartTagGUID = ((System.Runtime.InteropServices.GuidAttribute)attr).Value;
					break;
				}
			}
			attrs = action.GetCustomAttributes(false);
			foreach (System.Attribute attr in attrs)
			{
				if (Utilities.CompareADXStrings(attr.GetType().FullName, "System.Runtime.InteropServices.GuidAttribute"))
				{
					smartActionGUID = ((System.Runtime.InteropServices.GuidAttribute)attr).Value;
					break;
				}
			}
			string processModule = string.Empty;
			if (isMachineWide)
			{
				// For machine-wide registration the host process name is checked, and key creation
				// is skipped when it contains DEVENV, VCSEXPRESS or VBEXPRESS; per-user
				// registration leaves processModule empty, so the check passes.
				processModule = Process.GetCurrentProcess().MainModule.ModuleName;
			}
			bool isAlreadyDone = false;
			do			
			{
				if (processModule == string.Empty 
					|| (Utilities.IndexOfADXString(processModule, "DEVENV") == -1 
					&& Utilities.IndexOfADXString(processModule, "VCSEXPRESS") == -1
					&& Utilities.IndexOfADXString(processModule, "VBEXPRESS") == -1))
				{
					if ((smartTagGUID != string.Empty) && (smartActionGUID != string.Empty))
					{
						if (moduleInstance == null)
							moduleInstance = System.Activator.CreateInstance(module) as ADXSmartTagModule;
						// The attribute value is wrapped in braces, so a value 'X' gives the key
						// Actions\{X}; the key is created with no values and released at once.
						ADXRegistryKey actionKey = targetUser.CreateSubKey("Software\\Microsoft\\Office\\Common\\Smart Tag\\Actions\\{" + smartActionGUID + "}");
						try
						{
                        }
						finally
						{
							if (actionKey != null)
							{
								actionKey.Dispose();
							}
						}
						ADXRegistryKey recognizerKey = targetUser.CreateSubKey("Software\\Microsoft\\Office\\Common\\Smart Tag\\Recognizers\\{" + smartTagGUID + "}");
						try
						{
                        }
						finally
						{
							if (recognizerKey != null)
							{
								recognizerKey.Dispose();
							}
						}
					}
				}
				// On the first WOW64 pass isAlreadyDone becomes true and the do-while loops again.
				// The second pass finds it true, takes the else branch, resets it and the loop
				// ends. Without WOW64 the body runs once.
				if (isWow64 && (!isAlreadyDone))
				{
					isAlreadyDone = true;
					// The types are registered for the hive opposite the one targetClasses points
					// at now, which is the view the second pass switches to.
					if (targetClasses.TargetRegistryHive == ADXTargetRegistryHive.trh64Bits)
					{
						Utilities.Instance.RegisterType(module, true, isMachineWide, ADXTargetRegistryHive.trh32Bits, false);
						Utilities.Instance.RegisterType(recognizer, true, isMachineWide, ADXTargetRegistryHive.trh32Bits, false);
						Utilities.Instance.RegisterType(action, true, isMachineWide, ADXTargetRegistryHive.trh32Bits, false);
					}
					else
					{
						Utilities.Instance.RegisterType(module, true, isMachineWide, ADXTargetRegistryHive.trh64Bits, false);
						Utilities.Instance.RegisterType(recognizer, true, isMachineWide, ADXTargetRegistryHive.trh64Bits, false);
						Utilities.Instance.RegisterType(action, true, isMachineWide, ADXTargetRegistryHive.trh64Bits, false);
					}
					// SwapPlatform moves each target to the other registry view, so the second
					// pass writes the smart tag keys there too.
					if (targetClasses != null)
					{
						targetClasses.SwapPlatform();
					}
					if (targetMachine != null)
					{
						targetMachine.SwapPlatform();
					}
					if (targetUser != null)
					{
						targetUser.SwapPlatform();
					}
                }
				else
				{
					isAlreadyDone = false;
				}					
			}
			while (isAlreadyDone);
		}
		finally
		{
			// The temporary module and all three target keys are disposed even if registration
			// throws; the exception still reaches the caller.
			if (moduleInstance != null)
			{
				moduleInstance.Dispose();			
			}
			if (targetClasses != null)
			{
				targetClasses.Dispose();
			}
			if (targetMachine != null)
			{
				targetMachine.Dispose();
			}
			if (targetUser != null)
			{
				targetUser.Dispose();
			}
		}
	}

	/// <summary>
	/// The managed code passes a type to the unmanaged code and this unmanaged code uses that type to call the com_registration_method defined.
	/// You should define the com_registration_method for the Smart Tag to specify functionality to be performed by the smart tag library.
	/// </summary>
	public static void ADXSmartTagUnregister(Type module, Type recognizer, Type action)
	{
		// Mirrors ADXSmartTagRegister with the same per-user or machine-wide choice and
		// design-host check, but it deletes the two smart tag keys. On WOW64 it swaps views before
		// the second pass and only then unregisters the types.
		bool isWow64 = false;
		bool isMachineWide = false;
		ADXRegistryKey targetMachine = null;
		ADXRegistryKey targetClasses = null;
		ADXRegistryKey targetUser = null;
		try
		{
			bool isWindows32 = true;
			isWow64 = Utilities.CheckSystemWow64Support(ref isWindows32);
			//HKCU\Software\Microsoft\Office\Common\Smart Tag\Actions
			//HKCU\Software\Microsoft\Office\Common\Smart Tag\Recognizers
			ADXRegistry moduleClsidKey = ADXRegistry.CurrentUser.OpenKey("Software\\Classes\\CLSID\\" + module.GUID.ToString("B"), true);
			try
			{
				if (moduleClsidKey.CurrentKey == null)
				{
					isMachineWide = true;
				}
			}
			finally
			{
				moduleClsidKey.Dispose();
			}
			if (isMachineWide)
			{
				if (isWindows32)
				{
					targetUser = ADXRegistry.CurrentUser32;
					targetClasses = ADXRegistry.ClassesRoot32;
					targetMachine = ADXRegistry.LocalMachine32;
				}
				else
				{
					targetUser = ADXRegistry.CurrentUser64;
					targetClasses = ADXRegistry.ClassesRoot64;
					targetMachine = ADXRegistry.LocalMachine64;					
				}
			}
			else
			{
                if (isWindows32)
				{
					targetUser = ADXRegistry.CurrentUser32;
					targetMachine = ADXRegistry.LocalMachine32;
					targetClasses = ADXRegistry.CurrentUser32.OpenSubKey("Software\\Classes", true);
				}
				else
				{
					targetUser = ADXRegistry.CurrentUser64;
					targetMachine = ADXRegistry.LocalMachine64;
					targetClasses = ADXRegistry.CurrentUser64.OpenSubKey("Software\\Classes", true);
				}
			}
			string processModule = string.Empty;
			if (isMachineWide)
			{
				processModule = Process.GetCurrentProcess().MainModule.ModuleName;
			}
			bool isAlreadyDone = false;
			do			
			{
				if (processModule == string.Empty 
					|| (Utilities.IndexOfADXString(processModule, "DEVENV") == -1 
					&& Utilities.IndexOfADXString(processModule, "VCSEXPRESS") == -1
					&& Utilities.IndexOfADXString(processModule, "VBEXPRESS") == -1))
				{
					string smartTagGUID = string.Empty;
					string smartActionGUID = string.Empty;
					object[] attrs = recognizer.GetCustomAttributes(false);
					foreach (System.Attribute attr in attrs)
					{
						if (Utilities.CompareADXStrings(attr.GetType().FullName, "System.Runtime.InteropServices.GuidAttribute"))
						{
							smartTagGUID = ((System.Runtime.InteropServices.GuidAttribute)attr).Value;
							break;
						}
					}
					attrs = action.GetCustomAttributes(false);
					foreach (System.Attribute attr in attrs)
					{
						if (Utilities.CompareADXStrings(attr.GetType().FullName, "System.Runtime.InteropServices.GuidAttribute"))
						{
							smartActionGUID = ((System.Runtime.InteropServices.GuidAttribute)attr).Value;
							break;
						}
					}
					if ((smartTagGUID != string.Empty) && (smartActionGUID != string.Empty))
					{
						// A missing Actions or Recognizers parent key is skipped without error;
						// otherwise the braced GUID subkey is deleted.
						ADXRegistryKey actionsKey = targetUser.OpenSubKey("Software\\Microsoft\\Office\\Common\\Smart Tag\\Actions", true);
						try
						{
							if (actionsKey != null)
							{
								actionsKey.DeleteSubKey("{" + smartActionGUID +  "}", false);
							}
						}
						finally
						{
							if (actionsKey != null)
							{
								actionsKey.Dispose();
							}
						}
						ADXRegistryKey recognizersKey = targetUser.OpenSubKey("Software\\Microsoft\\Office\\Common\\Smart Tag\\Recognizers", true);
						try
						{
							if (recognizersKey != null)
							{
								recognizersKey.DeleteSubKey("{" + smartTagGUID + "}", false);
							}
						}
						finally
						{
							if (recognizersKey != null)
							{
								recognizersKey.Dispose();
							}
						}
					}
				}
				// The first WOW64 pass swaps all targets to the other view and loops. The second
				// pass deletes there, then unregisters the three types for the hive targetClasses
				// now points at, so types are unregistered only once and only on WOW64 systems.
				if (isWow64 && (!isAlreadyDone))
				{
					isAlreadyDone = true;
					if (targetMachine != null)
					{				
						targetMachine.SwapPlatform();
					}
					if (targetClasses != null)
					{				
						targetClasses.SwapPlatform();
					}
					if (targetUser != null)
					{				
						targetUser.SwapPlatform();
					}
				}
				else
				{					
					isAlreadyDone = false;
					if (isWow64)
					{
						Utilities.Instance.UnregisterType(module, isMachineWide, targetClasses.TargetRegistryHive, false, true);
						Utilities.Instance.UnregisterType(recognizer, isMachineWide, targetClasses.TargetRegistryHive, false, true);
						Utilities.Instance.UnregisterType(action, isMachineWide, targetClasses.TargetRegistryHive, false, true);
					}
				}
			}
			while (isAlreadyDone);
		}
		finally
		{
			if (targetClasses != null)
			{
				targetClasses.Dispose();
			}
			if (targetMachine != null)
			{
				targetMachine.Dispose();
			}
			if (targetUser != null)
			{
				targetUser.Dispose();
			}
		}
	}

	/// <summary>
	/// For each type RegistrationServices would register, points the InprocServer32 default value
	/// at mscoree.dll in the system folder. This happens only when the ProgID already registered
	/// under that CLSID in ClassesRoot equals the type's ProgID. A failure for one type is
	/// swallowed and the next type is tried.
	/// </summary>
	private void SetFullPathForMscoree(Assembly assembly, RegistrationServices regService)
	{
		Guid typeGuid = Guid.Empty;
		string progid;
		ADXRegistry progIdKey;
		ADXRegistry inprocServer32Key;
		string registeredProgId;
		Type[] regTypes = regService.GetRegistrableTypesInAssembly(assembly);
		foreach (Type type in regTypes) 
		{
			try
			{
				typeGuid = type.GUID;			
				progid = regService.GetProgIdForType(type);
				if ((typeGuid != Guid.Empty) && (progid != string.Empty)) 
				{			
					// Guid.ToString() gives the plain hyphenated form, so braces are added to
					// match the CLSID key name.
					progIdKey = ADXRegistry.ClassesRoot.OpenKey("CLSID\\{" + typeGuid.ToString() + "}\\ProgID", false);
					try
					{
						if (progIdKey.CurrentKey != null) 
						{
							registeredProgId = (string)progIdKey.CurrentKey.GetValue("", string.Empty);
							if (Utilities.CompareADXStrings(registeredProgId, progid)) 
							{
								inprocServer32Key = ADXRegistry.ClassesRoot.OpenKey("CLSID\\{" + typeGuid.ToString() + "}\\InprocServer32", true);
								try
								{
									if (inprocServer32Key.CurrentKey != null) 
									{
										inprocServer32Key.CurrentKey.SetValue("", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System),"mscoree.dll"));
									}
								}
								finally
								{
									inprocServer32Key.Dispose();
								}
							}
						}
					}
					finally
					{
						progIdKey.Dispose();
					}
				}
			}
			catch
			{
			}
		}
	}

	/// <summary>
	/// The "Addin" install parameter must be the full path of the add-in assembly.
	/// ObroVik.SmartTag.dll is expected in the same folder.
	/// </summary>
	internal void DoAfterInstall(InstallContext Context)
	{
		// An absent or empty 'Addin' parameter leaves the method with nothing to do.
		string addinPath = Context.Parameters["Addin"];					
		if (addinPath != null && addinPath != string.Empty)
		{		
			string addinDir = System.IO.Path.GetDirectoryName(addinPath);
			RegistrationServices asmReg = new RegistrationServices();
            Assembly addinAssembly;
			// ObroVik.SmartTag.dll is loaded from the add-in's folder. If it isn't in the GAC yet,
			// it is registered for COM, its InprocServer32 entries are repointed and its exported
			// type library is registered.
			addinAssembly = Assembly.LoadFrom(System.IO.Path.Combine(addinDir, "ObroVik.SmartTag.dll"));			
			if (!GACInstall.IsInstalled(addinAssembly.FullName))
			{
				try
				{
					if (asmReg.RegisterAssembly(addinAssembly, AssemblyRegistrationFlags.None))
					{
                        SetFullPathForMscoree(addinAssembly, asmReg);
						TypelibExporter exporter = new TypelibExporter();
						System.Runtime.InteropServices.ComTypes.ITypeLib typeLib = exporter.ExportAssembly(addinAssembly);
						if (typeLib != null)
						{
							Win32.RegisterTypeLib(typeLib, exporter.TLBName, Path.GetDirectoryName(exporter.TLBName));
						}
					}
				}
				catch(Exception e)
				{
					// DoErrorQuestion lets the user continue past a failed COM or type-library
					// registration; answering No throws and ends this install step.
					this.DoErrorQuestion(e.Message, e.Source);
				}
			}
			try
			{
				// The GAC add is tried on every install, even when the assembly was already there,
				// with addinPath passed along.
				GACInstall.AddAssemblyToCache(System.IO.Path.Combine(addinDir, "ObroVik.SmartTag.dll"), addinPath);
			}
			catch(Exception e)
			{
				this.DoErrorQuestion(e.Message, e.Source);
			}
			Assembly addin = Assembly.LoadFrom(addinPath);			
			// SetCodeBase records the add-in's file location in its COM registration. A false
			// result means no registrable types, which is reported through DoErrorQuestion.
			if (asmReg.RegisterAssembly(addin, AssemblyRegistrationFlags.SetCodeBase))
			{
				SetFullPathForMscoree(addin, asmReg);
				try
				{
                    // A LocalMachine key named after the add-in's full name is created and closed
                    // at once. RemoveLibrary later deletes it and counts the remaining keys.
                    // Failures here are ignored.
                    using (ADXRegistry key = ADXRegistry.LocalMachine.CreateKey(addin.FullName))
                    {
					}
				}
				catch
				{
				}					
			}
			else
			{
				DoErrorQuestion("The assembly " + addin.FullName + " contains no eligible types.", "Add-in Express .NET");
			}
		}
	}

	private void DoErrorQuestion(string message, string source)
	{
		// Yes returns and lets the caller go on; No throws an Exception carrying only the message,
		// which propagates out of DoAfterInstall or RemoveLibrary.
		if (MessageBox.Show(message + " Click 'Yes' to continue.", source, MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.No) 
		{
			throw new System.Exception(message);
		}
	}

	private void RemoveLibrary(string addinPath)
	{
		// Becomes true when no subkeys remain under the LocalMachine root after the add-in's key
		// is removed.
		bool lastAddin = false;
		if (addinPath != null && addinPath != string.Empty)
		{
			Assembly addin = Assembly.LoadFrom(addinPath);
			Assembly engine = Assembly.LoadFrom(Path.Combine(System.IO.Path.GetDirectoryName(addinPath), "ObroVik.SmartTag.dll"));
			try
			{
				// The add-in's key is removed first so the following count no longer includes it:
				// with two add-in keys, removing one leaves one and lastAddin stays false.
				// Registry failures in this block are ignored.
				using (ADXRegistry addinsKey = ADXRegistry.LocalMachine.OpenKey("", true))
				{
					if (addinsKey.CurrentKey != null)
					{
						addinsKey.CurrentKey.DeleteSubKey(addin.FullName);
					}
				}
				using (ADXRegistry addinsKey = ADXRegistry.LocalMachine.OpenKey(@"", false))
				{
					if (addinsKey.CurrentKey != null && addinsKey.CurrentKey.GetSubKeyNames().Length == 0) 
					{
						lastAddin = true;
					}
				}						
				if (lastAddin) 
				{
					// The product entry under InstalledProducts is deleted only once the last
					// add-in key is gone.
					using (ADXRegistry installedProductsKey = ADXRegistry.LocalMachine.OpenKey(@"SOFTWARE\Add-in Express\InstalledProducts\", true))
					{
						if (installedProductsKey.CurrentKey != null)
						{
							installedProductsKey.CurrentKey.DeleteSubKey("Add-in Express .NET", false);
						}
					}
				}
			}
			catch
			{
			}
			RegistrationServices asmReg = new RegistrationServices();
			try
			{
				// A failed unregistration asks the user; answering No throws out of RemoveLibrary.
				asmReg.UnregisterAssembly(addin);
			}
			catch(Exception e)
			{
				DoErrorQuestion(e.Message, e.Source);
			}
			{
				int refCount = 0;
				try
				{
					// The count is looked up by full name plus processor architecture; if the
					// lookup throws, refCount stays 0.
					refCount = GACInstall.GetReferenceCount(engine.FullName + ", processorArchitecture=" + engine.GetName().ProcessorArchitecture.ToString());
				}
				catch
				{
				}
				// A refCount of 0 or 1 removes the type library, the engine's folder under Common
				// Program Files and its COM registration. With refCount 1 the GAC removal below
				// also runs; with 3 only the GAC removal runs; with 0, including a failed lookup,
				// only this block runs.
				if ((refCount - 1) <= 0)
				{
					try
					{
						Guid typeLibGuid = Marshal.GetTypeLibGuidForAssembly(engine);
						try
						{
							// The type library is identified by the engine's type-library GUID and
							// its assembly major and minor version, with LCID 0 and the Win32
							// platform kind; a failure is ignored.
							Win32.UnRegisterTypeLib(ref typeLibGuid, (ushort)(engine.GetName().Version.Major), (ushort)(engine.GetName().Version.Minor), 0, System.Runtime.InteropServices.ComTypes.SYSKIND.SYS_WIN32);
						}
						catch
						{
						}
                        string dest = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
						dest = Path.Combine(dest, "Add-in Express\\Add-in Express .NET\\" + engine.FullName);
						if (Directory.Exists(dest))
						{
							Directory.Delete(dest, true);
						}
						asmReg.UnregisterAssembly(engine);						
					}
					catch(Exception e)
					{
						DoErrorQuestion(e.Message, e.Source);
					}
				}
				if (refCount > 0)
				{
					try
					{
						// The engine is removed from the GAC under its full name and architecture,
						// with addinPath passed along as in DoAfterInstall.
						GACInstall.RemoveAssemblyFromCache(engine.FullName + ", processorArchitecture=" + engine.GetName().ProcessorArchitecture.ToString(), addinPath);
					}
					catch(Exception e)
					{
						DoErrorQuestion(e.Message, e.Source);
					}
				}
			}
		}
	}

	/// <summary>
	/// Any exception from RemoveLibrary, including one thrown after the user answers No, is
	/// swallowed so the uninstall carries on.
	/// </summary>
	internal void DoBeforeUninstall(InstallContext Context)
	{
		try
		{
			RemoveLibrary(Context.Parameters["Addin"]);
		}
		catch
		{
		}
	}

	/// <summary>
	/// A rollback runs the same removal as an uninstall and likewise ignores every exception from
	/// it.
	/// </summary>
	internal void DoBeforeRollback(InstallContext Context)
	{
		try
		{
			RemoveLibrary(Context.Parameters["Addin"]);
		}
		catch
		{
		}
	}
}
}
