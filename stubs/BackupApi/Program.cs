// STAND-IN: API de backup online do fornecedor (não disponível aqui). POST /api/app/backup (multipart com
// accessCode e file) guarda o arquivo em <Pasta>/<accessCode>/; sem accessCode ou sem arquivo responde 400.
// Uso: dotnet BackupApi.dll --urls http://127.0.0.1:5080 --Pasta /caminho/dos/backups
var app = WebApplication.CreateBuilder(args).Build();
var pasta = app.Configuration["Pasta"] ?? Path.Combine(AppContext.BaseDirectory, "Backups");

app.MapPost("/api/app/backup", async (HttpRequest requisicao) =>
{
    if (!requisicao.HasFormContentType)
        return Results.BadRequest("Envie um formulário multipart.");

    var formulario = await requisicao.ReadFormAsync();
    var chave = Path.GetFileName(formulario["accessCode"].ToString());
    var arquivo = formulario.Files["file"];

    if (string.IsNullOrEmpty(chave) || arquivo == null)
        return Results.BadRequest("accessCode e file são obrigatórios.");

    Directory.CreateDirectory(Path.Combine(pasta, chave));

    using (var saida = File.Create(Path.Combine(pasta, chave, Path.GetFileName(arquivo.FileName))))
        await arquivo.CopyToAsync(saida);

    return Results.Ok();
});

app.Run();
