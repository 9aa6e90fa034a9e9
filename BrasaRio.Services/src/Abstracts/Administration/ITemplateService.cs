using System.Collections.Generic;
using System.Threading.Tasks;
using BrasaRio.Services.Models.Administration.Templates;

namespace BrasaRio.Services.Abstracts.Administration
{
    public interface ITemplateService
    {
        Task<List<TemplateTreeItem>> List();




        Task<Template> Load(string name);

        Task<Folder> LoadFolder(string path);

        Task<Document> LoadDocument(string path);
        




        Task<TemplateResult> UndoCheckout(string templateName);

        Task Create(string name, string baseTemplateName);
        
        Task<TemplateResult> Save(Template template);

        Task<TemplateResult> SaveFolder(Folder folder, string folderName);

        Task<TemplateResult> SaveDocument(Document document, string documentName, bool isRename);

        Task<TemplateResult> Delete(string path);     
    }
}
