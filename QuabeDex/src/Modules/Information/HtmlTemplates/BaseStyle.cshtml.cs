#pragma warning disable 1591

namespace QuabeDex.Modules.Information.HtmlTemplates {
    #line hidden
    
    /// <summary>
    /// BaseStyle
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("RazorTemplatePreprocessor", "2.6.0.0")]
    public class BaseStyle : BaseStyleBase
    {
        public override void Execute()
        {
WriteLiteral("\r\n<script");

WriteLiteral(" src=\"jquery-3.4.1.min.js\"");

WriteLiteral("></script>\r\n<script");

WriteLiteral(" src=\"bootstrap.4.3.1.min.js\"");

WriteLiteral("></script>\r\n<script");

WriteLiteral(" src=\"bootstrap.4.3.1.bundle.min.js\"");

WriteLiteral("></script>\r\n<link");

WriteLiteral(" href=\"bootstrap.4.3.1.min.css\"");

WriteLiteral("\r\n      rel=\"stylesheet\"");

WriteLiteral("\r\n      type=\"text/css\"");

WriteLiteral(">\r\n<link");

WriteLiteral(" rel=\"stylesheet\"");

WriteLiteral("\r\n      href=\"https://cdnjs.cloudflare.com/ajax/libs/font-awesome/5.8.2/css/all.css\"");

WriteLiteral(" />\r\n\r\n<style>\r\n");

 
    var regularFontPath = Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android ? "Ubuntu-R.ttf" : "Fonts/Ubuntu-R.ttf";
    var boldFontPath = Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android ? "Ubuntu-B.ttf" : "Fonts/Ubuntu-B.ttf";

WriteLiteral("\r\n        ");

WriteLiteral("@font-face {\r\n            font-family: Ubuntu;\r\n            src: url(\'");

#line 26 "..\..\..\..\..\..\JakartaEyeCenter\Modules\Information\HtmlTemplates\BaseStyle.cshtml"
                 Write(regularFontPath);

#line default
#line hidden

WriteLiteral("\');\r\n        }\r\n        ");

WriteLiteral("@font-face {\r\n            font-family: Ubuntu;\r\n            src: url(\'");

#line 29 "..\..\..\..\..\..\JakartaEyeCenter\Modules\Information\HtmlTemplates\BaseStyle.cshtml"
                 Write(boldFontPath);

#line default
#line hidden

WriteLiteral("\');\r\n            font-weight: bold;\r\n        }\r\n\r\n        body {\r\n            fon" +
"t-family: Ubuntu;\r\n            font-weight: 400;\r\n            font-size: 16px" +
@";
        }
</style>");

        }
    }
}
#pragma warning restore 1591
