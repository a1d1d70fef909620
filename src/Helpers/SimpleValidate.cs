/*
 * Validates an XML file against an XSD schema stored as a manifest resource in this assembly,
 * whose name is matched without regard to case. ValidateXML loads the schema and then reads the
 * whole document with a validating reader. Both steps report problems through the shared
 * ValidationEventHandler, which sets Valid and Errors. ErrorMsg exposes the last message recorded.
 */
using System;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;
using System.Windows.Forms;
using System.IO;

namespace _Common.Survey.Helpers
{
    /// <summary>
    /// Summary description for SimpleValidate.
    /// </summary>
    internal class SimpleValidate
    {
        private string Errors = "";
        private bool Valid = true;

        internal SimpleValidate()
        {
            //Examples of source and data can be found at:
            //  htp://support.microsoft.com/default.aspx?scid=kb;EN-US;315922
        }
        public string ErrorMsg
        {
            get { return this.Errors; }
        }
        internal bool ValidateXML(string xml_file, string schema_file)
        {
            // Starts out failed, so that if no resource name matches, the result is false with a
            // "Missing Resource" message.
            this.Valid = false;
            this.Errors = "Missing Resource: " + schema_file;
            //Find the assembly for our validator
            Assembly assemb = this.GetType().Assembly;

            string[] resource_names = assemb.GetManifestResourceNames();
            foreach (string resource_name in resource_names)
            {

                if (resource_name.ToUpper() == schema_file.ToUpper())
                {
                    // If reading the schema throws, the exception propagates and Errors keeps this
                    // message.
                    this.Errors = "Error loading resource: " + schema_file;

					Stream schemaStream = assemb.GetManifestResourceStream(resource_name);
					
					XmlSchema schema = new XmlSchema();
					
					schema = XmlSchema.Read(schemaStream, new ValidationEventHandler(this.ValidationEventHandler));
					schemaStream.Close();
					
					//Setup xml validation settings
					XmlReaderSettings settings = new XmlReaderSettings();
					settings.ValidationType = ValidationType.Schema;	//validate against the schema
					// The handler sets Valid to false for any severity, so a warning alone also
					// makes validation fail.
					settings.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;	//report warnings too
					settings.Schemas.Add(schema);
					settings.ValidationEventHandler += new System.Xml.Schema.ValidationEventHandler(this.ValidationEventHandler);

					//Setup our xml reader
					this.Valid = true;
					// Valid and Errors are reset here, so events raised while reading the schema
					// do not change the result; only events from reading the document count.
					this.Errors = "";
					XmlReader validateReader = XmlReader.Create(xml_file, settings);
					try {
						// Reading to the end is what drives validation, and each problem raises a
						// ValidationEventHandler call.
						while (validateReader.Read())	{
						}
					}
					finally {
						if (validateReader != null) {
							((IDisposable)validateReader).Dispose();
						}
					}

                    // Only the first matching resource is used.
                    break;
                }
            }

            return this.Valid;
        }

        private void ValidationEventHandler(object sender, ValidationEventArgs e)
        {
            string valid_error = e.Severity.ToString();
            valid_error += " : ";
            valid_error += e.Message;

            // Each event overwrites the previous one, so ErrorMsg holds only the last message,
            // formatted as the severity name, then " : ", then the text.
            this.Errors = valid_error;
            this.Valid = false;
        }
    }
}
