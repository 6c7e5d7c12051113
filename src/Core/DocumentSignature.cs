using System.Collections.Generic;
using System.Text;

namespace Circular.CorelDraw.Core
{
    public static class DocumentSignature
    {
        /// <summary>
        /// Firma completa a partir de un DocumentInfo: identidad, llave, estado
        /// de guardado y nombre y tamaño de cada página.
        /// </summary>
        public static string Of(DocumentInfo doc)
        {
            // A missing document gives the empty signature, distinct from any real one, which
            // always contains separators.
            if (doc == null) return "";
            var sb = new StringBuilder();
            sb.Append(doc.Id).Append('\u0001')
              .Append(doc.Name).Append('\u0001')
              .Append(doc.DocumentKey).Append('\u0001')
              .Append(doc.Saved ? '1' : '0');
            // Null Pages is treated as no pages.
            foreach (var p in doc.Pages ?? new PageInfo[0])
            {
                sb.Append('\u0001').Append(p.Name)
                  .Append('\u0002').Append(p.Width).Append('x').Append(p.Height);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Firma barata a partir de los nombres de páginas ({id, title, saved}),
        /// sin la geometría: alcanza para detectar cambio de documento (rename,
        /// guardar, agregar/borrar páginas, renombrar página) sin disparar en
        /// cambios de zoom/pan. Se usa en el polling del watcher.
        /// </summary>
        public static string Light(string id, string title, bool saved, IReadOnlyList<string> pageNames)
        {
            var sb = new StringBuilder();
            // Page sizes are left out, so resizing a page does not change this signature.
            sb.Append(id).Append('\u0001').Append(title).Append('\u0001').Append(saved ? '1' : '0');
            foreach (var n in pageNames ?? new string[0])
            {
                sb.Append('\u0001').Append(n);
            }
            return sb.ToString();
        }
    }
}
