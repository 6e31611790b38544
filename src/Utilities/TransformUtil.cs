using System;
using System.IO;
using System.Web;

using Saxon.Api;

namespace Evdanix.Genie.Utilities
    {
        public class TransformUtil
        {
            #region Metadata Map Generation

            /// <summary>
            /// Transforms the edit-screen definition into the MARC import stylesheet and writes it
            /// to the configured output path.
            /// </summary>
            internal static string UpdateMarcMapTransform()
            {
                string inputPath = "ConfigFiles\\MyEditScreens.config";
                string screenName = "catalog_edit";
                string outputPath = "MarcImport\\MarcToGenieImport.xsl";
                string xsltPath = "EditScreenToImportXsl.xsl";
                string createCatMarcXml = "false";

                // Each MarcSupport setting replaces the default above only when it is configured.
                inputPath = GenieAppConfig.Instance.GetAttributeValue("MarcSupport", "MapFileName", inputPath);
                screenName = GenieAppConfig.Instance.GetAttributeValue("MarcSupport", "MapScreenName", screenName);
                outputPath = GenieAppConfig.Instance.GetAttributeValue("MarcSupport", "MapImportTransform", outputPath);
                xsltPath = GenieAppConfig.Instance.GetAttributeValue("MarcSupport", "MapScreenTransform", xsltPath);
				createCatMarcXml = GenieAppConfig.Instance.GetAttributeValue("MarcSupport", "CreateCatMarcXml", createCatMarcXml);
                    
				FileInfo editScreenFile = new FileInfo(MakeFullPath(inputPath));
                Processor processor = new Processor();
                DocumentBuilder b = processor.NewDocumentBuilder();
                // The base URI lets relative references inside the document resolve against the
                // config file's location.
                b.BaseUri = new System.Uri(editScreenFile.ToString());
                //Load the XML document using the DocumentBuilder.Build method. 
                StreamReader sReader = editScreenFile.OpenText();
                System.Xml.XmlTextReader xmlReader = new System.Xml.XmlTextReader(sReader);
                // With no resolver, the reader does not fetch external DTDs or entities referenced
                // by the edit-screen file.
                xmlReader.XmlResolver = null;
                XdmNode input = b.Build(xmlReader);

                //Compile the transformation. 
                //Compile the source stylesheet document identified by the specified URI and return  an XsltExecutable that represents the compiled stylesheet object.
                XsltExecutable exec = processor.NewXsltCompiler().Compile(new System.Uri(MakeFullPath(xsltPath)));
                //Create a transformer
                XsltTransformer t = exec.Load();

                //set the root node of the source document to be the initial context node. 
                t.InitialContextNode = input;

                t.SetParameter(new QName("", "", "ScreenName"), new XdmAtomicValue(screenName));
                // This is passed as the text "true" or "false", not as a boolean, so the
                // stylesheet receives a string.
                t.SetParameter(new QName("", "", "CreateCatMarcXml"), new XdmAtomicValue(createCatMarcXml));
                Serializer serializer = new Serializer();
                outputPath = MakeFullPath(outputPath);

				if (File.Exists(outputPath))
				{
					try
					{
						File.Delete(outputPath);
					}
					catch (Exception ex)
					{
						throw ex;
					}
				}					

                //Open a FileStream to write to the file.
                FileStream fStream;
                try
                {
                    fStream = new FileStream(outputPath, FileMode.Create, FileAccess.Write);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                //Tell the serializer to send all of its output to the file by connecting it to the filestream.
                serializer.SetOutputStream(fStream);
                //Perform the transformation, sending all serializable output to the serializer.
                try
                {
                    t.Run(serializer);
                    fStream.Flush();
                    fStream.Close();
                    fStream.Dispose();
                    sReader.Close();
                    sReader.Dispose();
                }
                catch (Exception ex)
                {
                    fStream.Dispose();
                    throw ex;
                }

                // On success this always returns an empty string, and failures surface as
                // exceptions.
                return "";
            }
            #endregion

            private static string MakeFullPath(string fileName)
            {
                // A second character of ':' marks a drive path such as "C:\Maps\x.xsl", and a
                // leading backslash marks a rooted or UNC path. Both are returned unchanged. The
                // name must have at least two characters.
                if (fileName.Substring(1, 1) == ":" || fileName.StartsWith("\\"))
                {
                    return fileName;
                }

                // Relative names resolve against the application's physical folder, so this needs
                // a current HTTP request. For example, "MarcImport\x.xsl" under "D:\Site" becomes
                // "D:\Site\MarcImport\x.xsl".
                string fileFullPath = HttpContext.Current.Request.PhysicalApplicationPath;
                if (!fileFullPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    fileFullPath = fileFullPath + Path.DirectorySeparatorChar;
                }
                return fileFullPath + fileName; 
            }
         }
    }
