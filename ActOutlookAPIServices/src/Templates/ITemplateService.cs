using System.Collections.Generic;

namespace Act.Outlook.API.Services.Templates
{
    public interface ITemplateService
    {
        List<TemplateDescription> GetTemplates();
        /// <summary>
        /// TemplateService returns an empty string for an unknown id.
        /// </summary>
        string GetTemplateBody(string templateId);
        void Save(TemplateDescription description, string body);
        bool HasTemplates();
    }
}
