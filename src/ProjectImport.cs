/*
 * Reads a project record of type 12 whose text field holds a project name. Handle turns that name
 * into the path of a companion file next to the imported file, and imports that related file only
 * when the name is not blank.
 */
using System;
using System.IO;

using Brimeto.Vce.Data.DC;

[ImportType(ImportType.Points)]
[SupportedVersion("72", FileVersion.SCVer750, FileVersion.SCVer11)]
class ProjectImport : RecordBase, IItemHandler, ILabeled
{
	private Field FMSConfig = new Field(FieldKind.Text, 4, 8);
	private string FMSFileName = string.Empty;

	public ProjectImport(ByteBuffer pXfer, Brimeto.Vce.Data.DC.FileReader pReader)
	{
		recordType = 12;
		description = XorCharTransform.Transform("", 63061);
		ReadFields(pXfer, pReader);
	}

	#region Methods

	public void Handle(DcImporter fileTrx, int transactionIndex)
	{
		FileInfo fImportedFile = new FileInfo(fileTrx.Reader.FileName);

		// A file in /data/job gets /data/job_images/<name><suffix>, while a file already in
		// /data/job_images keeps that directory; the suffix is a fixed string.
		bool imagefile = fImportedFile.Directory.FullName.EndsWith("_images");
		if (imagefile)
			this.FMSFileName = fImportedFile.Directory.FullName + Path.DirectorySeparatorChar + this.ProjectName + XorCharTransform.Transform("", 59870);
		else
			this.FMSFileName = fImportedFile.Directory.FullName + "_images" + Path.DirectorySeparatorChar + this.ProjectName + XorCharTransform.Transform("", 59870);

		if (this.FMSConfig.AsString.Trim() != String.Empty)
			fileTrx.ImportRelatedFile(this);

		// The path is queued as a message whether or not the related file was imported.
		fileTrx.Reader.QueueMessage(this.FMSFileName);
	}

	#endregion

	#region Properties

	public string ProjectName
	{
		get { return this.FMSConfig.AsString.Trim(); }
	}

	string ILabeled.Label { get { return ProjectPath; } }

	public string ProjectPath
	{
		get { return this.FMSFileName.Trim(); }
	}

	#endregion
}
