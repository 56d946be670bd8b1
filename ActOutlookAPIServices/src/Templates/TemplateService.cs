/*
 * Stores template descriptions in an XML index in the add-in folder, and each template body in its
 * own file named after the id under a Templates subfolder. GetTemplates reloads the index on every
 * call and returns clones, so callers' edits never touch the cached list. The other methods use
 * the cached list and load it only while it is empty. Save updates or appends the description,
 * rewrites the index, then writes the body file.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Act.Outlook.API.Services.Templates
{
    public class TemplateService : ITemplateService
    {
        private List<TemplateDescription> _descriptions;
        private const string Filename = "Templates.xml";
        
        public TemplateService()
        {
            _descriptions = new List<TemplateDescription>();
        }

        public List<TemplateDescription> GetTemplates()
        {
            Load();
            var result = new List<TemplateDescription>();
            foreach (var description in _descriptions)
                result.Add((TemplateDescription)description.Clone());
            return result;
        }

        public string GetTemplateBody(string templateId)
        {
            // Searches the cached list without loading it. Until GetTemplates, HasTemplates or
            // Save has run, every id gets an empty string.
            var template = _descriptions.FirstOrDefault(d => d.Id == templateId);
            if (template == null)
                return string.Empty;
            return File.ReadAllText(Path.Combine(TemplatePath, template.Id + ".xml"));
        }

        public void Save(TemplateDescription description, string body)
        {
            Ensure();
            // Matches on Id. An existing entry is updated in place; otherwise the caller's own
            // instance is added to the cache.
            var template = _descriptions.FirstOrDefault(d => d.Id == description.Id);
            if (template != null)
            {
                template.Name = description.Name;
                template.Description = description.Description;
            }
            else
            {
                _descriptions.Add(description);
            }
            XmlSerializerUtil.Serialize(FilePath, _descriptions);
            File.WriteAllText(Path.Combine(TemplatePath, description.Id + ".xml"), body);
        }

        public bool HasTemplates()
        {
            Ensure();
            return _descriptions.Count > 0;
        }

        private void Ensure()
        {
            // Reloads whenever the list is empty, so an empty index is read again on every call.
            if (_descriptions.Count == 0)
                Load();
        }

        private void Load()
        {
            // A null result from deserialization becomes an empty list, so _descriptions is never
            // null.
            _descriptions = XmlSerializerUtil.Deserialize<List<TemplateDescription>>(FilePath) ?? new List<TemplateDescription>();
        }

        private string FilePath
        {
            get
            {
                return Path.Combine(PathProvider.RootFolder(), Filename);
            }
        }

        private string TemplatePath
        {
            get
            {
                // Created on demand, so the body file can always be written into it.
                var path = Path.Combine(PathProvider.RootFolder(), "Templates");
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
                return path;
            }
        }
    }
}
