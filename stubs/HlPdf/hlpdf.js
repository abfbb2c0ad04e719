// Stand-in for hlpdf.js, the PDF renderer that AbstractionBL.StartPDFProcessing runs with node (not in the repository;
// the real one prints the report page in a headless browser). It opens no page: it reads the request that the program
// wrote as a module (module.exports = {FileName, ReportUrl, OutputAbsPath, HeaderHtml, FooterHtml, ...}) and writes a
// one-page PDF to OutputAbsPath with the request's title (its file name) and text (the report's address, the header's
// and footer's text). It prints where it wrote it, or "Error in generating the PDF: ..." as the program reads it.
const fs = require('fs');
const path = require('path');

function text(html) {
    return String(html || '').replace(/<[^>]*>/g, ' ').replace(/&nbsp;/g, ' ').replace(/\s+/g, ' ').trim();
}

function pdfString(line) {
    return '(' + line.replace(/[^\x20-\x7e]/g, '?').replace(/([\\()])/g, '\\$1') + ')';
}

try {
    const request = require(path.resolve(process.argv[2]));
    const title = path.basename(String(request.FileName || 'report'), '.pdf');
    const lines = [title, 'Report: ' + (request.ReportUrl || ''), text(request.HeaderHtml), text(request.FooterHtml)].filter(line => line);
    const content = 'BT /F1 18 Tf 50 780 Td ' + lines.map((line, i) => (i === 1 ? '/F1 11 Tf 0 -30 Td ' : i > 1 ? '0 -16 Td ' : '') + pdfString(line) + ' Tj').join(' ') + ' ET';
    const objects = [
        '<< /Type /Catalog /Pages 2 0 R >>',
        '<< /Type /Pages /Kids [3 0 R] /Count 1 >>',
        '<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 5 0 R >> >> /Contents 4 0 R >>',
        '<< /Length ' + Buffer.byteLength(content, 'latin1') + ' >>\nstream\n' + content + '\nendstream',
        '<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>',
        '<< /Title ' + pdfString(title) + ' /Producer (hlpdf stand-in) >>'
    ];
    let pdf = '%PDF-1.4\n';
    const offsets = objects.map((object, i) => {
        const offset = Buffer.byteLength(pdf, 'latin1');
        pdf += (i + 1) + ' 0 obj\n' + object + '\nendobj\n';
        return offset;
    });
    const xref = Buffer.byteLength(pdf, 'latin1');
    pdf += 'xref\n0 ' + (objects.length + 1) + '\n0000000000 65535 f \n' + offsets.map(o => String(o).padStart(10, '0') + ' 00000 n \n').join('')
        + 'trailer\n<< /Size ' + (objects.length + 1) + ' /Root 1 0 R /Info 6 0 R >>\nstartxref\n' + xref + '\n%%EOF\n';
    fs.mkdirSync(path.dirname(path.resolve(request.OutputAbsPath)), { recursive: true });
    fs.writeFileSync(request.OutputAbsPath, pdf, 'latin1');
    console.log('PDF generated: ' + request.OutputAbsPath);
} catch (e) {
    console.log('Error in generating the PDF: ' + e.message);
}
