/*
 * Holds the whole terminal page as one HTML, CSS and script string. GetHtml returns the same
 * verbatim literal on every call, with no parameters. The script keeps a sequence counter for
 * resize messages and posts every key and resize through the WebView2 message bridge, and only
 * when that bridge exists.
 */
namespace ObbeZa
{
    /// <summary>
    /// The page of the modern command-line terminal shown in TerminalWebView. Keys go to the window
    /// as strings (Ctrl+V as "__JALVERA_PASTE__"), size changes as {t:"resize",cols,rows,seq};
    /// the window calls writeToTerminal/writeSystemNotice (Base64 UTF-8), getTerminalText,
    /// onResizeAck, setResizeMode and setConnectingState.
    /// </summary>
    public static class TerminalHtmlTemplate
    {
        public static string GetHtml()
        {
            // Text arrives as Base64, is turned into bytes with atob and decoded as UTF-8, then
            // has CSI escape sequences stripped before it is appended and scrolled into view.
            // Resize assumes an 8 by 17 pixel cell and 12 pixels of padding: a 812 by 352 area
            // gives (800/8) 100 columns and (340/17) 20 rows, never below 20 columns or 5 rows. An
            // ack clears pendingSeq only when its number matches. Turning off dynamic resize stops
            // resize posts. Ctrl plus a letter sends its control code (Ctrl+C gives 67-64 = 3),
            // Backspace sends 0x7f and the arrow keys send escape sequences.
            return @"<!DOCTYPE html>
<html><head><meta charset=""utf-8"">
<style>
html,body{margin:0;height:100%;background:#0c0c0c;color:#cccccc;font:14px Consolas,monospace}
#term{box-sizing:border-box;height:100%;margin:0;padding:6px;overflow-y:auto;white-space:pre-wrap;word-break:break-all;outline:none}
.notice{color:#8ab4f8}
#connecting{display:none;position:fixed;top:0;right:0;padding:4px 8px;background:#333}
</style></head>
<body>
<pre id=""term"" tabindex=""0""></pre><div id=""connecting"">Connecting...</div>
<script>
var term=document.getElementById('term'),seq=0,dynamicResize=true,pendingSeq=-1;
function decode(b){var s=atob(b),a=new Uint8Array(s.length);for(var i=0;i<s.length;i++)a[i]=s.charCodeAt(i);return new TextDecoder('utf-8').decode(a);}
function append(text,cls){var span=document.createElement('span');if(cls)span.className=cls;span.textContent=text.replace(/\x1b\[[0-9;?]*[A-Za-z]/g,'');term.appendChild(span);term.scrollTop=term.scrollHeight;}
function writeToTerminal(b){append(decode(b));}
function writeSystemNotice(b){append(decode(b),'notice');}
function getTerminalText(){return term.textContent;}
function setConnectingState(on){document.getElementById('connecting').style.display=on?'block':'none';}
function setResizeMode(d){dynamicResize=d;sendResize();}
function onResizeAck(s){if(s===pendingSeq)pendingSeq=-1;}
function post(m){if(window.chrome&&window.chrome.webview)window.chrome.webview.postMessage(m);}
function sendResize(){if(!dynamicResize)return;var w=8,h=17;var cols=Math.max(20,Math.floor((term.clientWidth-12)/w)),rows=Math.max(5,Math.floor((term.clientHeight-12)/h));pendingSeq=++seq;post({t:'resize',cols:cols,rows:rows,seq:seq});}
var keys={Enter:'\r',Backspace:'\x7f',Tab:'\t',Escape:'\x1b',ArrowUp:'\x1b[A',ArrowDown:'\x1b[B',ArrowRight:'\x1b[C',ArrowLeft:'\x1b[D',Home:'\x1b[H',End:'\x1b[F',Delete:'\x1b[3~'};
term.addEventListener('keydown',function(e){
 if(e.ctrlKey&&(e.key==='v'||e.key==='V')){post('__JALVERA_PASTE__');e.preventDefault();return;}
 if(e.ctrlKey&&e.key.length===1){var c=e.key.toUpperCase().charCodeAt(0)-64;if(c>0&&c<32){post(String.fromCharCode(c));e.preventDefault();}return;}
 if(keys[e.key]){post(keys[e.key]);e.preventDefault();return;}
 if(e.key.length===1){post(e.key);e.preventDefault();}
});
window.addEventListener('resize',sendResize);
window.addEventListener('load',function(){term.focus();sendResize();});
</script></body></html>";
        }
    }
}
