// Stand-in for the NuGet package GenerativeAI, which is not served here: only the members that
// MainWindow calls. It hands each request on to Google's served Google.GenAI client, whose answer
// has the same shape, with the candidates as an array.
using System.Linq;
using System.Threading.Tasks;
using Google.GenAI;
using Google.GenAI.Types;

namespace GenerativeAI;

public class GenerativeModel
{
    private readonly Client client;
    private readonly string modelName;

    public GenerativeModel(string apiKey, string modelName)
    {
        client = new Client(apiKey: apiKey);
        this.modelName = modelName;
    }

    public async Task<GenerateContentResponse> GenerateContentAsync(string prompt)
    {
        var response = await client.Models.GenerateContentAsync(modelName, prompt);
        return new GenerateContentResponse
        {
            Candidates = response.Candidates?.ToArray(),
            PromptFeedback = response.PromptFeedback,
        };
    }
}

public class GenerateContentResponse
{
    public Candidate[] Candidates { get; init; }
    public GenerateContentResponsePromptFeedback PromptFeedback { get; init; }
}
