/// <summary>
/// Picks an importer for a file and records the choice in an ImportInfo passed by reference. The
/// importer array is built once, when first needed, and cached in the importers field, which
/// Importers and both SelectImporter overloads share. Selection first checks that the file can be
/// opened for reading, then asks each importer in array order. Importers that expose type
/// descriptions are tried once per description through SelectTypeDescription, and other importers
/// are asked through CanImport alone.
/// </summary>
internal class ImporterManager : Brimeto.Vce.Data.DC.IImporterManager
{
    /// <summary>
    /// After the first call, this returns the cached array whatever project is passed.
    /// </summary>
    public Brimeto.Vce.Data.Interfaces.IImporter[] Importers(Brimeto.Vce.Core.Components.Project prj)
    {
        if (importers == null)
        {
            importers = CreateImporters(prj);
        }
        return importers;
    }
    public Brimeto.Vce.Data.Interfaces.IImporter SelectImporter(Brimeto.Vce.Core.Components.Project project, string fileName)
    {
        Brimeto.Vce.Data.DC.ImportInfo info = new Brimeto.Vce.Data.DC.ImportInfo(fileName, null, project);
        SelectImporter(project, ref info);
        // This is null when nothing matched, because the ref overload clears Importer in that
        // case.
        return info.Importer;
    }
    public void SelectImporter(Brimeto.Vce.Core.Components.Project project, ref Brimeto.Vce.Data.DC.ImportInfo info)
    {
        try
        {
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(info.Path);
            // Opening the file with read sharing and closing it at once makes a missing, locked or
            // unreadable file fail here, before any importer runs.
            using (System.IO.FileStream stream = fileInfo.Open(System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
            {
            }
        }
        catch (System.IO.IOException ex)
        {
            // The new message is the text from XorCharTransform.Transform followed by the original
            // message, and the caught exception is not kept.
            throw new System.Exception(XorCharTransform.Transform("", 58758) + ex.Message);
        }
        catch (System.UnauthorizedAccessException ex)
        {
            throw new System.Exception(XorCharTransform.Transform("", 59274) + ex.Message);
        }
        if (importers == null)
        {
            importers = CreateImporters(project);
        }
        foreach (Brimeto.Vce.Data.Interfaces.IImporter importer in importers)
        {
            try
            {
                if (importer is Brimeto.Vce.Data.Interfaces.IImporterTypeDescription)
                {
                    SelectTypeDescription((Brimeto.Vce.Data.Interfaces.IImporterTypeDescription)importer, ref info);
                    // A type-description importer that finds no match falls through to the next
                    // importer and is not asked again through plain CanImport.
                    if (info.NoMatchFound)
                        continue;
                    return;
                }
                if (importer.CanImport(info.Path, info.Project))
                {
                    info.NoMatchFound = false;
                    info.TypeDescription = importer.ImportTypeDescriptionFoundDuringCanImport;
                    info.Importer = importer;
                    return;
                }
            }
            catch (System.UnauthorizedAccessException ex)
            {
                // Errors raised inside an importer are rethrown as plain System.Exception, so
                // callers cannot catch them by their original type.
                throw new System.Exception(XorCharTransform.Transform("", 61979) + ex.Message);
            }
            catch (System.IO.IOException ex)
            {
                throw new System.Exception(XorCharTransform.Transform("", 61680) + ex.Message);
            }
            catch (System.ApplicationException ex)
            {
                throw new System.Exception(XorCharTransform.Transform("", 59385) + ex.Message);
            }
        }
        // This is reached only when no importer matched, and it clears any earlier result.
        info.Importer = null;
        info.NoMatchFound = true;
        info.TypeDescription = null;
    }
    private void SelectTypeDescription(Brimeto.Vce.Data.Interfaces.IImporterTypeDescription typeImporter, ref Brimeto.Vce.Data.DC.ImportInfo info)
    {
        // Starting from a cleared result means a failed search leaves info reporting no match.
        info.NoMatchFound = true;
        info.TypeDescription = null;
        info.Importer = null;
        string[] descriptions = typeImporter.GetTypeDescriptions();
        foreach (string description in descriptions)
        {
            // Each description is set on the importer before CanImport, so CanImport judges the
            // file against it. After the loop, the importer keeps the last description tried.
            typeImporter.TypeDescription = description;
            if (!((Brimeto.Vce.Data.Interfaces.IImporter)typeImporter).CanImport(info.Path, info.Project))
            {
                continue;
            }
            // The comparison ignores case and includes the dot, so ".csv" and "data.CSV" both
            // become ".CSV" and match. A description that CanImport accepts is still skipped if
            // the extension differs.
            if (typeImporter.DefinitionExtension.ToUpper() == System.IO.Path.GetExtension(info.Path).ToUpper())
            {
                info.NoMatchFound = false;
                info.TypeDescription = ((Brimeto.Vce.Data.Interfaces.IImporter)typeImporter).ImportTypeDescriptionFoundDuringCanImport;
                info.Importer = (Brimeto.Vce.Data.Interfaces.IImporter)typeImporter;
                return;
            }
        }
    }
    private static Brimeto.Vce.Data.Interfaces.IImporter[] CreateImporters(Brimeto.Vce.Core.Components.Project project)
    {
        Brimeto.Vce.Data.Interfaces.IImporter importer = null;
        System.Collections.Generic.List<Brimeto.Vce.Data.Interfaces.IImporter> list = new System.Collections.Generic.List<Brimeto.Vce.Data.Interfaces.IImporter>();
        importer = new Brimeto.Vce.Data.DC.ImportCmd();
        list.Add(importer);
        return list.ToArray();
    }
    private Brimeto.Vce.Data.Interfaces.IImporter[] importers;
}
