<?xml version="1.0" encoding="utf-8"?>
<!-- The UnformattedPlus view's HTML back to USFM, as the Standard view's. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
	<xsl:import href="view:Standard-Reverse.xslt"/>
</xsl:stylesheet>
