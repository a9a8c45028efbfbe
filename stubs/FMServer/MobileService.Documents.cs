// Stands in for the Calbedex FM MobileService, documents and files: building documents by folder, PDF reports, backups
// of the app's outbox, and the files (documents, photos, drawings, reports) the answers link to.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using FM.Service;

namespace FMServer
{
	public partial class MobileService
	{
		// Without a DocumentType filter the answer is the document types (folders) with their counts; with one, the files.
		public List<BuildingDocumentInfo> GetBuildingDocuments(List<RPC_DocumentFilter> filters, AttributeNameEnum orderBy)
		{
			var documents = c.Documents.Where(d => filters.All(f => Matches(d, f))).ToList();
			if (filters.Any(f => f.Attribute == AttributeNameEnum.DocumentType))
			{
				var files = orderBy == AttributeNameEnum.LastModified ? documents.OrderByDescending(d => d.UploadedDate) : documents.OrderBy(d => d.Name);
				return files.Select(d => new BuildingDocumentInfo
				{
					MasterID = d.MasterID, Count = 1, MatchName = AttributeNameEnum.FileName, Name = d.Name, DisplayName = d.Name,
					DownloadURL = FileUrl("document", d.MasterID, d.Name), FileSizeValue = Size(Encoding.UTF8.GetByteCount(d.Text ?? "")).Item1,
					FileSizeUnit = Size(Encoding.UTF8.GetByteCount(d.Text ?? "")).Item2, UploadedBy = d.UploadedBy, UploadedDate = d.UploadedDate, Version = d.Version.ToString()
				}).ToList();
			}
			var folders = documents.GroupBy(d => d.DocumentType);
			folders = orderBy == AttributeNameEnum.LastModified ? folders.OrderByDescending(g => g.Max(d => d.UploadedDate)) : folders.OrderBy(g => g.Key);
			return folders.Select(g => new BuildingDocumentInfo
			{
				Count = g.Count(), MatchName = AttributeNameEnum.DocumentType, Name = g.Key, DisplayName = g.Key, DownloadURL = "", FileSizeUnit = "", FileSizeValue = "",
				UploadedBy = "", UploadedDate = g.Max(d => d.UploadedDate), Version = ""
			}).ToList();
		}

		bool Matches(Document d, RPC_DocumentFilter f)
		{
			var building = BuildingOrNull(d.BuildingMasterID);
			switch (f.Attribute)
			{
				case AttributeNameEnum.DocumentType: return d.DocumentType == f.Value;
				case AttributeNameEnum.FileName: return d.Name.Contains(f.Value ?? "", StringComparison.OrdinalIgnoreCase);
				case AttributeNameEnum.Location: return string.IsNullOrEmpty(f.Value) || building?.LocationName == f.Value;
				case AttributeNameEnum.BuildingName: return building?.Name == f.Value;
				case AttributeNameEnum.BuildingMasterID:
				case AttributeNameEnum.ReferenceID: return d.BuildingMasterID == f.IntegerValue;
				default: return true;
			}
		}

		static (string, string) Size(int bytes)
		{
			return bytes < 1024 ? (bytes.ToString(), " B") : ((bytes / 1024.0).ToString("0.0", CultureInfo.InvariantCulture), " KB");
		}

		public bool BackupFile(string fileName, byte[] fileBytes)
		{
			c.Files.Add(new StoredFile { MasterID = c.NextId(), Kind = "backup", Name = fileName, UserMasterID = me.MasterID, Data = fileBytes ?? new byte[0] });
			return true;
		}

		// Makes the object's report as a PDF and answers where to fetch it; internal lines only in an internal report.
		public string PrintPdfReport(int masterID, CalbedexFmObjectTypeEnum objectType, bool isInternal)
		{
			ViewReport report;
			if (IsWorkOrder(objectType))
				report = WorkOrderReport(c.WorkOrder(masterID)).Report;
			else if (IsTicket(objectType))
				report = TicketReport(c.Ticket(masterID)).Report;
			else if (IsAsset(objectType))
				report = GetAssetReport(masterID).Report;
			else if (objectType == CalbedexFmObjectTypeEnum.Building)
				report = GetBuildingReport(masterID).Report;
			else if (objectType == CalbedexFmObjectTypeEnum.Room)
				report = GetRoomReport(masterID).Report;
			else
				throw new Fault("UnknownObject", "No reports of type " + objectType);

			string Text(ViewReportLine l) => string.IsNullOrEmpty(l.Key) ? "  " + l.Value : "  " + l.Key + ": " + l.Value;
			var lines = new List<string> { report.CombinedTitle, "" };
			foreach (var header in report.Headers)
				lines.AddRange(new[] { header.Title }.Concat(header.ReportLines.Where(l => isInternal || l.LineType != ReportLineTypeEnum.Internal).Select(Text)).Append(""));
			foreach (var body in report.BodyParts)
				lines.AddRange(new[] { (body.EntryDateString + " " + body.EntryTitle).Trim() }.Concat(body.ReportLines.Where(l => isInternal || l.LineType != ReportLineTypeEnum.Internal).Select(Text)).Append(""));

			var name = (report.IdentificationField + " " + report.TitleField).Trim().Replace('/', '-') + ".pdf";
			var file = new StoredFile { MasterID = c.NextId(), Kind = "report", Name = name, UserMasterID = me.MasterID, Data = Files.Pdf(lines) };
			c.Files.Add(file);
			return FileUrl("report", file.MasterID, name);
		}
	}

	// GET: the version list and the files under /c/{customer id}/files/{kind}/{id}/{name}; null when there is no such file.
	public static class Files
	{
		public static (byte[], string) Get(Store store, string baseUrl, string path)
		{
			if (path.Equals("/fmopgaverversions.xml", StringComparison.OrdinalIgnoreCase))
				return (VersionService.VersionList(store), "text/xml; charset=utf-8");
			var parts = path.Split('/');
			if (parts.Length < 6 || parts[1] != "c" || parts[3] != "files" || !int.TryParse(parts[5], out var id))
				return (null, null);
			var c = store.FindCustomer(parts[2]);
			if (c == null)
				return (null, null);
			switch (parts[4])
			{
				case "document":
					var document = c.Documents.FirstOrDefault(d => d.MasterID == id);
					return document == null ? (null, null) : (Encoding.UTF8.GetBytes(document.Text ?? ""), Type(document.Name));
				case "photo":
					var photo = c.Photos.FirstOrDefault(p => p.MasterID == id);
					return photo == null ? (null, null) : (photo.Data, photo.Data.Length > 1 && photo.Data[0] == 0x89 ? "image/png" : "image/jpeg");
				case "drawing":
					var drawing = c.Drawings.FirstOrDefault(d => d.MasterID == id);
					return drawing == null ? (null, null) : (Svg(c, drawing), "image/svg+xml");
				default:
					var file = c.Files.FirstOrDefault(f => f.MasterID == id && f.Kind == parts[4]);
					return file == null ? (null, null) : (file.Data, Type(file.Name));
			}
		}

		static string Type(string name)
		{
			switch (Path.GetExtension(name).ToLowerInvariant())
			{
				case ".pdf": return "application/pdf";
				case ".txt": return "text/plain; charset=utf-8";
				case ".csv": return "text/csv; charset=utf-8";
				case ".xml": return "text/xml; charset=utf-8";
				default: return "application/octet-stream";
			}
		}

		// The floor plan: the outlines and labels of the rooms on the drawing's floor.
		static byte[] Svg(Customer c, Drawing d)
		{
			string F(double v) => v.ToString("0.##", CultureInfo.InvariantCulture);
			var svg = new StringBuilder($"<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 {F(d.Width)} {F(d.Height)}\">");
			foreach (var r in c.Rooms.Where(r => r.FloorMasterId == d.FloorMasterID))
			{
				var points = string.Join(" ", Enumerable.Range(0, r.Outline.Count / 2).Select(i => F(r.Outline[2 * i]) + "," + F(r.Outline[2 * i + 1])));
				svg.Append($"<polygon points=\"{points}\" fill=\"none\" stroke=\"black\" stroke-width=\"0.1\"/>");
				svg.Append($"<text x=\"{F(r.MapX)}\" y=\"{F(r.MapY)}\" font-size=\"0.8\" text-anchor=\"middle\">{System.Security.SecurityElement.Escape((r.RoomNumber + " " + r.RoomName).Trim())}</text>");
			}
			return Encoding.UTF8.GetBytes(svg.Append("</svg>").ToString());
		}

		// A plain PDF of text lines on A4 pages in Helvetica.
		public static byte[] Pdf(List<string> lines)
		{
			const int perPage = 54;
			var latin1 = Encoding.Latin1;
			var pages = Enumerable.Range(0, Math.Max(1, (lines.Count + perPage - 1) / perPage)).Select(p => lines.Skip(p * perPage).Take(perPage)).ToList();
			var objects = new List<string>
			{
				"<< /Type /Catalog /Pages 2 0 R >>",
				"<< /Type /Pages /Kids [" + string.Join(" ", pages.Select((p, i) => (4 + 2 * i) + " 0 R")) + "] /Count " + pages.Count + " >>",
				"<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>"
			};
			foreach (var page in pages)
			{
				var content = "BT /F1 10 Tf 14 TL 50 800 Td\n" + string.Concat(page.Select(l => "(" + (l ?? "").Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ") Tj T*\n")) + "ET";
				objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (objects.Count + 2) + " 0 R >>");
				objects.Add("<< /Length " + latin1.GetByteCount(content) + " >>\nstream\n" + content + "\nendstream");
			}
			var pdf = new StringBuilder("%PDF-1.4\n");
			var offsets = new List<int>();
			for (var i = 0; i < objects.Count; i++)
			{
				offsets.Add(latin1.GetByteCount(pdf.ToString()));
				pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
			}
			var xref = latin1.GetByteCount(pdf.ToString());
			pdf.Append("xref\n0 ").Append(objects.Count + 1).Append("\n0000000000 65535 f \n");
			foreach (var offset in offsets)
				pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
			pdf.Append("trailer\n<< /Size ").Append(objects.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF");
			return latin1.GetBytes(pdf.ToString());
		}
	}
}
