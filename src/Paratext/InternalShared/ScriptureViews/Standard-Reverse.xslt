<?xml version="1.0" encoding="utf-8"?>
<!--
	The Standard view's HTML back to USFM: the USFM kept in the "usfm:..." comments and the text, leaving out what
	the page shows but can't edit (contenteditable="false": verse and chapter numbers, callers, pictures). The other
	editable views import this one.
-->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:ext="urn:extensions">
	<xsl:output method="text" encoding="utf-8"/>

	<xsl:template match="comment()[starts-with(., 'usfm:')]">
		<xsl:value-of select="ext:UnescapeComment(substring(., 6))"/>
	</xsl:template>

	<xsl:template match="*[@contenteditable = 'false']"/>
</xsl:stylesheet>
