using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

//NuGet: GenerativeAI
using GenerativeAI;

namespace ChatBox;

public partial class MainWindow
{
    /// <summary>
    /// Stays null if construction throws; AskGemini checks this before every request.
    /// </summary>
    GenerativeModel _model;

    //===============================================
    //Get key from Google AI Studio: https://aistudio.google.com/app/apikey
    string _ApiKey = "YOUR_API_KEY";

    public MainWindow()
    {
        InitializeComponent();
        // Failures are reported, not rethrown, so the window still opens without a model.
        InitializeGeminiModel();
    }

    //=====================================================
    //Handle ask gemini event
    private async void txbPrompt_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Return) // Handle Enter key presses
        {
            // The text is copied before the box is cleared, so the prompt sent is what was typed.
            var inputPrompt = txbPrompt.Text; //text input from textbox
            txbPrompt.Clear(); //Clear textbox text
            txbPrompt.Focus(); //Focus to text box
            await AskGemini(inputPrompt);
        }
    }

    //=====================================================
    //Handle initialize gemini model
    private void InitializeGeminiModel()
    {
        try
        {
            _model = new GenerativeModel(_ApiKey, "gemini-2.0-flash");
        }
        catch (Exception ex)
        {
            StoriesApplication.GUI.Message.fMessageOk.Show(this, $"Lỗi khởi tạo Gemini model: {ex.Message}");
        }
    }

    //===============================================
    //Ask AI
    private async Task AskGemini(string inputPrompt)
    {
        // Clearing comes before the checks, so even empty input or a missing model wipes the
        // previous answer.
        rtxbChat.Document.Blocks.Clear(); //Clear all text
        if (_model == null)
        {
            StoriesApplication.GUI.Message.fMessageOk.Show(this, "Gemini model chưa được khởi tạo.");
            return;
        }

        if (string.IsNullOrWhiteSpace(inputPrompt))
        {
            StoriesApplication.GUI.Message.fMessageOk.Show(this, "Vui lòng nhập câu hỏi.");
            return;
        }

        // This line stays; the answer paragraph is added below it.
        rtxbChat.AppendText("Gemini AI đang suy nghĩ...\n"); //Updates for users

        try
        {
            var response = await _model.GenerateContentAsync(inputPrompt);

            // Only the first part of the first candidate is shown; further parts or candidates are
            // ignored.
            if (response?.Candidates != null && response.Candidates.Length > 0 &&
                response.Candidates[0]?.Content?.Parts != null && response.Candidates[0].Content.Parts.Count > 0)
            {
                var textResponse = response.Candidates[0].Content.Parts[0].Text;
                //Display with typing effect
                await DisplayTextWithTypingEffect(textResponse);
            }
            else
            {
                var errorMessage = "Không nhận được phản hồi từ Gemini.";
                // BlockReason is appended only when PromptFeedback is present.
                if (response?.PromptFeedback != null)
                {
                    errorMessage += $" PromptFeedback: {response.PromptFeedback.BlockReason}";
                }
                rtxbChat.AppendText(errorMessage + "\n");
                StoriesApplication.GUI.Message.fMessageOk.Show(this, errorMessage);
            }
        }
        catch (Exception ex)
        {
            // Errors appear both in the chat area and in a message box.
            var errorMessage = $"Đã xảy ra lỗi: {ex.Message}";
            rtxbChat.AppendText(errorMessage + "\n");
            StoriesApplication.GUI.Message.fMessageOk.Show(this, "Lỗi khi gọi Gemini API: " + ex.Message);
        }
    }

    //===================================================
    //Fake typing effect
    private async Task DisplayTextWithTypingEffect(string text)
    {
        // Create a new paragraph and add it to the RichTextBox document
        var paragraph = new Paragraph();
        rtxbChat.Document.Blocks.Add(paragraph);

        // Use a StringBuilder to handle real-time text buildup
        StringBuilder buffer = new StringBuilder();

        // Number of characters to process in a batch
        int batchSize = 10; // Adjust this value as desired
        // A 25-character answer goes out as 10, 10 and 5 characters, with 150 ms of delay in
        // total.
        int delayMs = 50;   // Delay between batches to create the typing effect

        // Empty text leaves the new paragraph empty.
        for (int i = 0; i < text.Length; i++)
        {
            // Add the character to the buffer
            buffer.Append(text[i]);

            // Check if the batch size is reached or it's the last character
            if (buffer.Length >= batchSize || i == text.Length - 1)
            {
                // Get the text from the buffer
                string batchText = buffer.ToString();

                // Clear the buffer for the next batch
                buffer.Clear();

                // Append the batch to the paragraph's inline content
                await Dispatcher.InvokeAsync(() =>
                {
                    // Each batch becomes its own Run inside the same paragraph.
                    paragraph.Inlines.Add(new Run(batchText));
                    // Scrolls after every batch so the newest text stays visible.
                    myScrollBar.ScrollToEnd();
                });

                // Add a delay to create a typing effect
                await Task.Delay(delayMs);
            }
        }
    }
}
