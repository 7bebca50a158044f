/*
 * Reads and writes rows of the Spectrum table through the query helpers inherited from
 * DataRepository, and turns each row into an Item or a Spectrum. Most readers put a placeholder
 * with ID -1 in front of or in place of real rows. Its text comes from FileResource, so callers
 * always have a "not assigned" choice or result. Node-based lookups find a spectrum by walking
 * from a Node through Link and TableName to Spectrum. Overloads that take a bool transaction flag
 * only pass it on to the base helpers. The insert and update methods report success only when
 * exactly one row was affected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.OleDb;
using Dial.Data.OleDatabases;

namespace Structure.Repositories
{
    /// <summary>
    /// Holds no fields of its own; every read and write below is a single call to the
    /// ExecuteDBQuery or ExecuteDBNonQuery helpers of the base class.
    /// </summary>
    internal class SpectrumRepository : DataRepository
    {
        public SpectrumRepository(DBI.DBI dbi)
            : base(dbi)
        { }

        /// <summary>
        /// Erstellt eine Liste mit Items von allen vorhandenen Spektren. 
        /// </summary>
        /// <returns>
        /// Ein List-Object.
        /// </returns>
        public List<Item> GetSpectrumItems()
        {
            // The result is never empty: even with an empty table it holds the placeholder item,
            // so a list built from it has a "Not assigned" first entry.
            List<Item> spectrumList = new List<Item>();
            // Type is selected but not read here; Item receives only ID, label and content.
            DataTable spectrumTable = ExecuteDBQuery("SELECT ID, Label, Content, [Type] FROM Spectrum");

            int rowCount = spectrumTable.Rows.Count;
            // The placeholder uses ID -1 and the illuminant text for every spectrum type, and it
            // is added before the loop so it stays at index 0.
            spectrumList.Add(new Item(-1, "Not assigned", FileResource.NotAssignedIlluminantSpectrum));

            for (Int32 i = 0; i < rowCount; i++)
            {
                // Label and Content are cast straight to string, so a NULL in either column throws
                // InvalidCastException; only ID goes through Convert.
                Int32 spectrumID = Convert.ToInt32(spectrumTable.Rows[i]["ID"]);
                String label = (string)spectrumTable.Rows[i]["Label"];
                String content = (string)spectrumTable.Rows[i]["Content"];
                spectrumList.Add(new Item(spectrumID, label, content));
            }
            // Rows after the placeholder keep the order the database returns them in; no sorting
            // is done here.
            return spectrumList;
        }

        /// <summary>
        /// Ruft alle vorhandenen Spektren ab und erstellt aus diesen eine Liste aus Spectrum-Objekten.
        /// </summary>
        /// <returns>
        /// Die Liste der Spektren.
        /// </returns>
        public List<Spectrum> GetSpectrumList()
        {
            // Same shape as GetSpectrumItems but builds Spectrum objects and also reads Type, with
            // the placeholder labelled "NotAssigned" without a space.
            List<Spectrum> list = new List<Spectrum>();
            DataTable dt = ExecuteDBQuery("SELECT ID, Label, Content, [Type] FROM Spectrum");

            int rowCount = dt.Rows.Count;
            list.Add(new Spectrum(-1, "NotAssigned", FileResource.NotAssignedIlluminantSpectrum));

            for (Int32 i = 0; i < rowCount; i++)
            {
                Int32 spectrumID = Convert.ToInt32(dt.Rows[i]["ID"]);
                String label = (string)dt.Rows[i]["Label"];
                String content = (string)dt.Rows[i]["Content"];
                // A NULL Type becomes 0, and type is declared inside the loop so each row starts
                // again from 0.
                Int32 type = 0;
                if (dt.Rows[i]["Type"] != DBNull.Value)
                {
                    type = Convert.ToInt32(dt.Rows[i]["Type"]);
                }
                list.Add(new Spectrum(spectrumID, label, content, type));
            }
            return list;
        }

            /// <summary>
        /// Ruft alle vorhandenen Spektren ab und erstellt aus diesen eine Liste aus Spectrum-Objekten.
        /// </summary>
        /// <returns>
        /// Die Liste der Spektren.
        /// </returns>
        public List<Spectrum> GetSpectrumList(int type)
        {
            List<Spectrum> list = new List<Spectrum>();

            // The name "TypeID" is bound to the [TypeID:] placeholder in the SQL below.
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            OleDatabaseCommandParameter typeParam = new OleDatabaseCommandParameter("TypeID", OleDbType.Integer, type);

            parameters.Add(typeParam);
            // The using block disposes the DataTable once the rows have been copied into Spectrum
            // objects.
            using (DataTable dt = ExecuteDBQuery("SELECT ID, Label, Content, [Type] FROM Spectrum WHERE [Type] = [TypeID:]", parameters))
            {
                int rowCount = dt.Rows.Count;
                List<Spectrum> specList = new List<Spectrum>();
                // specType is declared outside the loop, but the WHERE clause uses equality, so no
                // returned row has a NULL Type and the value is always set from the current row.
                int specType = 0;
                // The placeholder depends on the requested type: 1 gets the illuminant text, 2
                // gets the filter text, and any other type gets no placeholder, so index 0 is then
                // a real row.
                if (type == 1)
                {
                    list.Add(new Spectrum(-1, "NotAssigned", FileResource.NotAssignedIlluminantSpectrum));
                }
                else if (type == 2)
                {
                    list.Add(new Spectrum(-1, "NotAssigned", FileResource.NotAssignedFilterSpectrum));
                }

                for (Int32 i = 0; i < rowCount; i++)
                {
                    Int32 spectrumID = Convert.ToInt32(dt.Rows[i]["ID"]);
                    String label = (string)dt.Rows[i]["Label"];
                    String content = (string)dt.Rows[i]["Content"];
                    if (dt.Rows[i]["Type"] != DBNull.Value)
                    {
                        specType = Convert.ToInt32(dt.Rows[i]["Type"]);
                    }
                    specList.Add(new Spectrum(spectrumID, label, content, specType));
                }
                // Only the database rows are sorted, by Label, after the placeholder is already in
                // place, so it stays first; for example labels D65, A, C give NotAssigned, A, C,
                // D65.
                list.AddRange(specList.OrderBy(x => x.Label).ToList());
            }
            return list;
        }

        /// <summary>
        /// Same filter and placeholder rules as GetSpectrumList(int) but run with the transaction
        /// flag, and rows are not sorted, so they keep database order.
        /// </summary>
        public List<Spectrum> GetSpectrumList(int type, bool transaction)
        {
            List<Spectrum> list = new List<Spectrum>();

            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            OleDatabaseCommandParameter typeParam = new OleDatabaseCommandParameter("TypeID", OleDbType.Integer, type);

            parameters.Add(typeParam);
            DataTable dt = ExecuteDBQuery("SELECT ID, Label, Content, [Type] FROM Spectrum WHERE [Type] = [TypeID:]", parameters, transaction);

            int rowCount = dt.Rows.Count;
            // Two separate ifs here, but since type has one value at most one placeholder is
            // added.
            if (type == 1)
            {
                list.Add(new Spectrum(-1, "NotAssigned", FileResource.NotAssignedIlluminantSpectrum));
            }
            if (type == 2)
            {
                list.Add(new Spectrum(-1, "NotAssigned", FileResource.NotAssignedFilterSpectrum));
            }
            for (Int32 i = 0; i < rowCount; i++)
            {
                Int32 spectrumID = Convert.ToInt32(dt.Rows[i]["ID"]);
                String label = (string)dt.Rows[i]["Label"];
                String content = (string)dt.Rows[i]["Content"];
                Int32 specType = 0;
                if (dt.Rows[i]["Type"] != DBNull.Value)
                {
                    specType = Convert.ToInt32(dt.Rows[i]["Type"]);
                }
                list.Add(new Spectrum(spectrumID, label, content, specType));
            }
            return list;
        }

        /// <summary>
        /// Ruft die Spektrumsbeschreibung des angegebenen Spektrums ab.
        /// </summary>
        /// <param name="id">Die Id des Spektrums, welches abgefragt wird.</param>
        /// <returns>
        /// Das Spektrum.
        /// </returns>
        public Spectrum GetSpectrum(int id)
        {
            // Starts with the illuminant placeholder, which is returned unchanged when no row has
            // this ID, whatever the spectrum's type would be.
            Spectrum spec = new Spectrum(-1, "Not Assigned", FileResource.NotAssignedIlluminantSpectrum);

            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            OleDatabaseCommandParameter idParam = new OleDatabaseCommandParameter("ID", OleDbType.Integer, id);

            parameters.Add(idParam);
            DataTable dt = ExecuteDBQuery("SELECT ID, Label, Content, [Type] FROM Spectrum WHERE ID=[ID:]", parameters);

            Int32 rowCount = dt.Rows.Count;
            // Only the first row is read; ID is expected to match at most one row.
            if (rowCount > 0)
            {
                Int32 specID = Convert.ToInt32(dt.Rows[0]["ID"]);
                String label = (string)dt.Rows[0]["Label"];
                String content = (string)dt.Rows[0]["Content"];
                Int32 type = 0;
                if (dt.Rows[0]["Type"] != DBNull.Value)
                {
                    type = Convert.ToInt32(dt.Rows[0]["Type"]);
                }
                spec = new Spectrum(specID, label, content, type);
            }
            return spec;
        }

        /// <summary>
        /// Same as GetSpectrum(int) but the query runs with the transaction flag.
        /// </summary>
        public Spectrum GetSpectrum(int id, bool transaction)
        {
            Spectrum spec = new Spectrum(-1, "Not Assigned", FileResource.NotAssignedIlluminantSpectrum);

            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            OleDatabaseCommandParameter idParam = new OleDatabaseCommandParameter("ID", OleDbType.Integer, id);

            parameters.Add(idParam);
            DataTable dt = ExecuteDBQuery("SELECT ID, Label, Content, [Type] FROM Spectrum WHERE ID=[ID:]", parameters, transaction);

            Int32 rowCount = dt.Rows.Count;
            if (rowCount > 0)
            {
                Int32 specID = Convert.ToInt32(dt.Rows[0]["ID"]);
                String label = (string)dt.Rows[0]["Label"];
                String content = (string)dt.Rows[0]["Content"];
                Int32 type = 0;
                if (dt.Rows[0]["Type"] != DBNull.Value)
                {
                    type = Convert.ToInt32(dt.Rows[0]["Type"]);
                }
                spec = new Spectrum(specID, label, content, type);
            }
            return spec;
        }

        /// <summary>
        /// Ruft die zugeordnete Spektrums-ID anhand der ID des Standard-Nodes ab.
        /// </summary>
        /// <param name="nodeId">Die ID des Standard-Nodes, welche das Spektrum enthält.</param>
        public int GetSpectrumId(int nodeId)
        {
            // The lookup works in two steps: find a Link whose ParentID is the node and whose
            // ChildTableNameID points at the TableName row with Content "Spectrum", then use that
            // Link's ChildID as the Spectrum ID.
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            OleDatabaseCommandParameter nodeIdParam = new OleDatabaseCommandParameter("NodeID", OleDbType.Integer, nodeId);

            parameters.Add(nodeIdParam);
            DataTable dt = ExecuteDBQuery("SELECT Spectrum.ID\r\n" +
            "            FROM Spectrum INNER JOIN (TableName INNER JOIN (Node INNER JOIN Link ON Node.ID = Link.ParentID) ON TableName.ID = Link.ChildTableNameID) ON Spectrum.ID = Link.ChildID\r\n" +
            "            WHERE (((TableName.Content)=\"Spectrum\") AND ((Node.ID)=[NodeID:]))", parameters);

            // -1 means the node has no linked spectrum; if several links match, the first returned
            // row wins.
            int spectrumId = -1;
            if (dt.Rows.Count > 0)
            {
                // The selected column is Spectrum.ID, and the result column is read here under the
                // name "ID".
                spectrumId = Convert.ToInt32(dt.Rows[0]["ID"]);
            }
            return spectrumId;
        }

        /// <summary>
        /// Ruft die Spektrumsbeschreibung anhand der ID des Standard-Nodes ab, welcher das Spektrum enthält.
        /// </summary>
        /// <param name="nodeId">Die ID des Standard-Nodes, welche das Spektrum enthält.</param>
        public string GetSpectrumContent(int nodeId)
        {
            // Uses the same join as GetSpectrumId but selects the content text instead of the ID.
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            OleDatabaseCommandParameter nodeIdParam = new OleDatabaseCommandParameter("NodeID", OleDbType.Integer, nodeId);

            parameters.Add(nodeIdParam);
            DataTable dt = ExecuteDBQuery("SELECT Spectrum.Content\r\n" +
            "            FROM Spectrum INNER JOIN (TableName INNER JOIN (Node INNER JOIN Link ON Node.ID = Link.ParentID) ON TableName.ID = Link.ChildTableNameID) ON Spectrum.ID = Link.ChildID\r\n" +
            "            WHERE (((TableName.Content)=\"Spectrum\") AND ((Node.ID)=[NodeID:]))", parameters);

            // With no linked spectrum the illuminant placeholder text is returned, so callers
            // cannot tell "none" from a spectrum whose content equals that text.
            string content = FileResource.NotAssignedIlluminantSpectrum;
            if (dt.Rows.Count > 0)
            {
                content = (string)dt.Rows[0]["Content"];
            }
            return content;
        }

        /// <summary>
        /// Combines the node join with a full row read and runs inside the transaction flag given,
        /// returning a placeholder Spectrum with ID -1 when the node has no linked spectrum.
        /// </summary>
        public Spectrum GetSpectrumByNodeId(int nodeId, bool transaction)
        {
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            OleDatabaseCommandParameter nodeIdParam = new OleDatabaseCommandParameter("NodeID", OleDbType.Integer, nodeId);

            parameters.Add(nodeIdParam);
            // Label and Type are bracketed, as in the other queries, while ID and Content are not.
            DataTable dt = ExecuteDBQuery("SELECT Spectrum.ID, Spectrum.[Label], Spectrum.Content, Spectrum.[Type]\r\n" +
            "            FROM Spectrum INNER JOIN (TableName INNER JOIN (Node INNER JOIN Link ON Node.ID = Link.ParentID) ON TableName.ID = Link.ChildTableNameID) ON Spectrum.ID = Link.ChildID\r\n" +
            "            WHERE (((TableName.Content)=\"Spectrum\") AND ((Node.ID)=[NodeID:]))", parameters, transaction);

            Spectrum spec = new Spectrum(-1, "Not assigned", FileResource.NotAssignedIlluminantSpectrum);
            if (dt.Rows.Count > 0)
            {
                Int32 specID = Convert.ToInt32(dt.Rows[0]["ID"]);
                String label = (string)dt.Rows[0]["Label"];
                String content = (string)dt.Rows[0]["Content"];
                Int32 type = 0;
                if (dt.Rows[0]["Type"] != DBNull.Value)
                {
                    type = Convert.ToInt32(dt.Rows[0]["Type"]);
                }

                spec = new Spectrum(specID, label, content, type);
            }
            return spec;
        }

        /// <summary>
        /// Speichert ein neues Spektrum mit seiner zugehörigen ID im Spektrums-Datenbankfeld ab.
        /// </summary>
        /// <param name="spec">Das zu speichernde Spektrum.</param>
        /// <returns>
        /// TRUE, wenn das Spektrum erfolgreich abgespeichert wurde.
        /// </returns>
        public bool SaveSpectrum(Spectrum spec, bool transaction)
        {
            // The ID comes from the caller and is inserted explicitly, so the caller must pick an
            // ID not already in the table.
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            OleDatabaseCommandParameter specIdParam = new OleDatabaseCommandParameter("SpectrumID", OleDbType.Integer, spec.ID);
            OleDatabaseCommandParameter labelParam = new OleDatabaseCommandParameter("Label", OleDbType.VarWChar, spec.Label);
            OleDatabaseCommandParameter contentParam = new OleDatabaseCommandParameter("Content", OleDbType.VarWChar, spec.Content);
            OleDatabaseCommandParameter typeParam = new OleDatabaseCommandParameter("Type", OleDbType.Integer, spec.Type);
            // Parameters are added in the same order their placeholders appear in the INSERT; keep
            // the two in step when changing either.
            parameters.Add(specIdParam);
            parameters.Add(labelParam);
            parameters.Add(contentParam);
            parameters.Add(typeParam);


            int numRows = ExecuteDBNonQuery("INSERT INTO Spectrum (ID, [Label], Content, [Type]) VALUES ([SpectrumID:], [Label:], [Content:], [Type:])", parameters, transaction);
            // Any count other than 1 gives false; a failing insert may instead surface as an
            // exception from the base helper, which is not caught here.
            if (numRows != 1)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Löscht ein Spektrum anhand der angegebenen ID aus der Datenbank.
        /// </summary>
        /// <param name="spectrumId">Die ID des Spektrums, welches gelöscht werden soll.</param>
        public void DeleteSpectrum(int spectrumId, bool transaction)
        {
            // The single parameter binds to the [SpectrumID:] placeholder in the DELETE.
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            OleDatabaseCommandParameter specIdParam = new OleDatabaseCommandParameter("SpectrumID", OleDbType.Integer, spectrumId);
            parameters.Add(specIdParam);

            // The affected-row count is discarded, so deleting an ID that does not exist completes
            // without any signal. Links that point at the spectrum are not touched here.
            ExecuteDBNonQuery("DELETE FROM Spectrum WHERE ID=[SpectrumID:]", parameters, transaction);
        }

        /// <summary>
        /// Aktualisiert den Label und die Beschreibung eines Spektrums anhand des Datenbank-Feld.
        /// </summary>
        /// <param name="spec">Das zu aktualisierende Spektrum.</param>
        /// <returns>
        /// TRUE, wenn das Spektrum erfolgreich upgedated werden konnte.
        /// </returns>
        public bool UpdateSpectrum(Spectrum spec, bool transaction)
        {
            // Only Label and Content are written; ID selects the row, and Type is left as stored
            // even if spec.Type differs.
            OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter> parameters = new OleDatabaseCommandParameterCollection<OleDatabaseCommandParameter>();
            OleDatabaseCommandParameter labelParam = new OleDatabaseCommandParameter("Label", OleDbType.VarWChar, spec.Label);
            OleDatabaseCommandParameter contentParam = new OleDatabaseCommandParameter("Content", OleDbType.VarWChar, spec.Content);
            OleDatabaseCommandParameter specIdParam = new OleDatabaseCommandParameter("ID", OleDbType.Integer, spec.ID);
            // Added in the order Label, Content, ID, matching the order of the placeholders in the
            // UPDATE text.
            parameters.Add(labelParam);
            parameters.Add(contentParam);
            parameters.Add(specIdParam);

            int numRows = ExecuteDBNonQuery("UPDATE Spectrum SET Label=[Label:], [Content]=[Content:] WHERE ID=[ID:]", parameters, transaction);
            // An ID with no row updates nothing and returns false rather than throwing.
            if (numRows != 1)
            {
                return false;
            }
            return true;
        }
    }
}
