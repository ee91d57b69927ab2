// 公用客户端脚本
// 文本框超过 n 个字符时提示并截断
function isOver(obj, n) {
	if (obj.value.length > n) {
		alert("输入内容不能超过 " + n + " 个字符，超出部分将被截去。");
		obj.value = obj.value.substring(0, n);
		obj.focus();
		return true;
	}
	return false;
}

// 弹出小窗口(播放器等)
function openwin(url) {
	window.open(url, "_blank", "width=420,height=480,resizable=yes,scrollbars=yes");
}
