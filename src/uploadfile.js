// Client script of the LTAjaxUpFile upload control: submits a control's form into its hidden
// iframe, then asks QueryLoadStatu.aspx about the upload until it is finished, cancelled or refused.
var ltupfileCollection = window.ltupfileCollection || [];

function jsupfile(name)
{
	document.getElementById("upfile_form_" + name).submit();
	document.getElementById("progressBar").style.visibility = "visible";
	setTimeout(function () { ltQueryStatu(name); }, 500);
}

function ltQueryStatu(name)
{
	var request = new XMLHttpRequest();
	request.open("GET", "QueryLoadStatu.aspx?mode=" + new Date().getTime() + "|" + name, true);
	request.onload = function ()
	{
		var xml = request.responseXML;
		function get(tag)
		{
			var node = xml.getElementsByTagName(tag)[0];
			return node ? node.textContent : "";
		}
		var result = document.getElementById("result_" + name);
		result.className = uploadStatuStyle;
		var finish = get("finish");
		if (finish == "0")
		{
			result.textContent = updataingStr + get("oldfilename") + " " + get("filePostBytes") + "/" + get("filelen") + " " + get("NetworkFlux");
			ltShowBlocks(parseInt(get("ProgressPercent"), 10));
			setTimeout(function () { ltQueryStatu(name); }, 500);
		}
		else if (finish == "1")
		{
			ltShowBlocks(9);
			result.textContent = updataokStr + get("oldfilename");
			var callback = new XMLHttpRequest();
			callback.open("GET", upfilecontrolsname + "?CallBack=" + encodeURIComponent(get("uploadGuid")), true);
			callback.send();
		}
		else
		{
			result.textContent = finish == "2" ? userHelpMess : OverSizeMess;
		}
	};
	request.send();
}

function ltShowBlocks(count)
{
	for (var i = 1; i <= 9; i++)
	{
		document.getElementById("block" + i).style.backgroundColor = i <= count ? bar_color : "";
	}
}
